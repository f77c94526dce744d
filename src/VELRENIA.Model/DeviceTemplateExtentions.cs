using System.Collections.Generic;
using System.Linq;
using Grid;
using VELRENIA.Utils;

namespace VELRENIA.Model
{
    /// <summary>
    /// Методы получения свойств для редактора шаблонов
    /// </summary>
    public static class DeviceTemplateExtentions
    {
        /// <summary>
        /// A device or agent is first replaced by its script device child, so properties come from
        /// the script device; with an agent given, only properties passing CheckCurrentUser for it
        /// are returned.
        /// </summary>
        public static IEnumerable<IPropertyBase> TemplateProperties(this IObjectBase @object, IObjectBase agent)
        {
            if (@object.IsDevice())
            {
                @object = @object.FindChildByTag((TagID)VELRENIATags.ScriptDevice);
            }
            if (@object.IsAgent())
            {
                @object = @object.DeviceForAgent().FindChildByTag((TagID)VELRENIATags.ScriptDevice);
            }
            var propertyList = new List<IPropertyBase>();
            TemplatePropertiesRec(@object, propertyList);
            return agent != null
                ? propertyList.Where(p => p.CheckCurrentUser(agent)).ToList()
                : propertyList;
        }

        /// <summary>
        /// Получить список редактируемых параметров прибора.
        /// Редактируемый параметр помечен тэгом PropertyListWhiteTag и имеет право записи Write
        /// </summary>
        /// <param name="config">Конфиг прибора\узла</param>
        /// <param name="properties">Список свойств с атрибутом DLMSAttribute</param>
        private static void TemplatePropertiesRec(IObjectBase config, ICollection<IPropertyBase> properties)
        {
            // A property is listed only when it has a nonzero CID, has no black tag on its
            // definition, carries the white tag on itself or its owner, has Write access, and
            // passes the parent check.
            foreach (IPropertyBase p in config.DLMSProperties())
            {
                //Если свойство с атрибутом, то получаем его
                if (p.DLMSSpecAttribute("CID", 0) == 0) continue;
                //Если есть тэг запрета на чтение (PropertyListBlackTag), то пропускаем
                if (p.Definition.CheckTag((TagID)VELRENIATags.PropertyListBlackTag)) continue;
                //Если нет тетга ручного ввода (PropertyListWhiteTag) или тега чтения или точки парвила чтения результата (WhiteTag), то пропускаем свойство
                if (!p.Owner.CheckTag((TagID)VELRENIATags.PropertyListWhiteTag) && !p.CheckTag((TagID)VELRENIATags.PropertyListWhiteTag))
                {
                    continue;
                }
                if ((p.Definition.AccessRight & OPCBase.AccessRight.Write) == 0)
                {
                    continue;
                }
                if (!RecurciveParentCheck(p.Owner))
                {
                    continue;
                }
                //Если условия пройдены добавляем свойство
                properties.Add(p);
            }
        }

        /// <summary>
        /// Walks up through ancestors carrying the edit black tag until a device is reached; the
        /// result is the PROP_IS_HAS_CH value of the last tagged ancestor seen, or false if none
        /// had the tag.
        /// </summary>
        private static bool RecurciveParentCheck(IObjectBase menuObjectBase)
        {
            IObjectBase localObj = menuObjectBase;
            bool isLowestCondition = false;
            while (localObj == null || !((localObj.IsType(ObjectConsts.TYPE_Object_Device))|| isLowestCondition))
            {
                // Reaching a null parent ends the walk with the flag found so far.
                if (localObj == null) return isLowestCondition;
                if (localObj.CheckTag((TagID)VELRENIATags.EditPropertyBlackTag))
                    isLowestCondition = localObj.Get<bool>(PropertyType.PROP_IS_HAS_CH, true);
                localObj = localObj.Parent(delegate(IObjectBase parent) { return parent.CheckTag((TagID)VELRENIATags.EditPropertyBlackTag); });
            }
            return isLowestCondition;
        }
    }
}
