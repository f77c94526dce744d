/*
 * Mirrors objects of a model tree into an OPC address space by creating OPC objects and properties
 * and binding each model object and property to its OPC counterpart. AddObject is the entry point.
 * It finds the nearest ancestor that owns an OPC object and asks the dictionary for the relation
 * between the parent and child definitions. It then either creates a new OPC object from the
 * definition's OPC template, along with any intermediate template levels found by a breadth-first
 * search of definition parents, or attaches the object's properties to the ancestor's OPC object.
 * Existing OPC children with the same definition ID and number are reused, and free numbers are
 * requested from the address space when a number is unset or already taken; once objects are
 * bound, SetPropertiesValue pushes later values to their OPC properties.
 */
using Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using OPCBase;
using IObjectDefinition = OPCBase.IObjectDefinition;
using IDictionary = Grid.IDictionary;
using IAddressSpace = OPCBase.IAddressSpace;
using IObject = OPCBase.IObject;
using ObjectType = OPCBase.ObjectType;

namespace OPCSync
{
    public class SimpleSync
    {
        /// <summary>
        /// Source of the relation between a parent's definition and a child's definition. The
        /// constructor always sets it, loading a fresh Dictionary when none is passed.
        /// </summary>
        private readonly IDictionary _dic = null;
        /// <summary>
        /// Address space that receives the created objects and properties, hands out free object
        /// numbers and supplies the OPC property definitions.
        /// </summary>
        private readonly IAddressSpace _pluginSpace = null;

        /// <summary>
        /// Marks a number as not chosen yet. GenerateNameAndNumber treats it as a request for a
        /// free number from the address space.
        /// </summary>
        private const int NO_OBJECT_NUMBER = -1;

        /// <summary>
        /// A null pluginSpace throws, because every add goes through the address space. A null dic
        /// is replaced by a newly loaded Dictionary.
        /// </summary>
        public SimpleSync(IDictionary dic, IAddressSpace pluginSpace)
        {
            if (dic == null)
            {
                _dic = new Dictionary();
                _dic.Load();
            }
            else
            {
                _dic = dic;
            }

            _pluginSpace = pluginSpace ?? throw new ArgumentNullException("pluginSpace");
        }

        /// <summary>
        /// Returns true both on success and when there is nothing to do, that is when the object is
        /// already bound or when no parent or dictionary relation is found. Objects whose
        /// definition has an OPC template get their own OPC object. Others share the OPC object of
        /// the nearest OPC ancestor and contribute their properties to it. Any exception becomes a
        /// false result with its message in error.
        /// </summary>
        public bool AddObject(IObjectBase obj, out string fullName, out string error)
        {
            fullName = string.Empty;
            error = string.Empty;
            try
            {
                if (obj.OpcObject != null)
                {
                    return true;
                }

                IObjectBase opcParent;
                IObjectRelation template;
                if (!GetObjectOpcTemplate(obj, out opcParent, out template))
                {
                    // A missing relation is not treated as an error; the object is simply left
                    // unbound.
                    return true;
                }
                if (obj.Definition.OPCObject != null)
                {
                    var addResult = AddTemplateObject(obj, out fullName, opcParent, template, ref error);
                    // Only these two result codes count as success; any other code from
                    // AddTemplateObject yields false.
                    return addResult == EAddTemplateObject.Good || addResult == EAddTemplateObject.SetPropertiesOPCIDs;
                }

                // Without an OPC ancestor the properties have nowhere to go. This is an error only
                // if at least one property maps to an OPC property ID other than -1.
                if (opcParent == null)
                {
                    if (obj.Properties.Any(p => p.Definition.OPCPropertyID != -1))
                    {
                        error = "Не найден объект ОРС для добавления свойств (не найден родитель с OPCID.HasValue)";
                        return false;
                    }
                    return true;
                }

                // The object shares its ancestor's OPC object. This is why FindOpcParent has to
                // look past ancestors whose definition has no OPC template.
                obj.OpcObject = opcParent.OpcObject;
                List<ObjectPropertyArg> properties;
                var result = PrepareAddProperties(obj, out properties, ref error);
                if (!result)
                {
                    return false;
                }
                // Properties are created on the shared OPC object first and only then looked up by
                // ID to bind the model properties.
                Add(obj.OpcObject, properties);

                SetPropertiesOPCIDs(obj);

                return result;
            }
            catch(Exception e)
            {
                error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Throws for an object whose definition has an OPC template but which has no OPC object
        /// yet; a null obj skips this check. Only properties already bound to an OPC property are
        /// written, and the rest are ignored.
        /// </summary>
        public static void SetPropertiesValue(IObjectBase obj, params IPropertyBase[] props)
        {
            if (obj != null && obj.Definition.OPCObject != null && obj.OpcObject == null)
            {
                throw new InvalidOperationException(
                    $"Объект {obj.FullName()} не добавлен в АП ОРС сервера");
            }

            foreach (var p in props.Where(p => p.OpcProperty != null))
            {
                p.OpcProperty.Value = p.GetValueAsObject();
            }
        }

        /// <summary>
        /// Walks up the chain of OPC parents and returns the nearest ancestor that owns its OPC
        /// object rather than sharing it. An ancestor whose definition has no OPC template may hold
        /// its own OPC ancestor's object. The recursive call finds that ancestor, and if both hold
        /// the same OPC object the search keeps climbing. Returns null when the chain ends without
        /// a match.
        /// </summary>
        private static IObjectBase FindOpcParent(IObjectBase obj)
        {
            while (obj != null)
            {
                var opcParent = GetOpcParent(obj);
                if (opcParent is null)
                {
                    break;
                }
                if (opcParent.OpcObject != null)
                {
                    var opcGrandParent =
                        opcParent.Definition.OPCObject == null
                        ? FindOpcParent(opcParent)
                        : null;
                    if (opcGrandParent == null || opcGrandParent.OpcObject != opcParent.OpcObject)
                    {
                        return opcParent;
                    }
                }
                obj = opcParent;
            }
            return null;
        }

        /// <summary>
        /// Breadth-first search upward through definition parents, from target toward a definition
        /// with the given type and user ID. Each path starts at a direct parent of target, limited
        /// to parentType when one is given, and grows by one parent per round. All paths in a round
        /// therefore have the same length, and the first match is a shortest one. Returns null when
        /// no path remains or when paths grow longer than shortest.
        /// </summary>
        private IEnumerable<IObjectDefinition> FindOPCPath(
            int opcParentType, int opcParentSubType,
            IObjectDefinition target, IObjectDefinition parentType,
            int shortest)
        {
            List<IList<IObjectDefinition>> paths = new List<IList<IObjectDefinition>>();

            // Тип подходит сразу
            foreach (var p in target.Parents)
            {
                if (parentType == null || p == parentType)
                {
                    paths.Add(new List<IObjectDefinition> { p });
                }
            }

            while (paths.Count > 0)
            {
                var newPaths = new List<IList<IObjectDefinition>>();

                foreach (var p in paths)
                {
                    if (p.Count > shortest)
                    {
                        return null;
                    }

                    var current = p.Last();
                    // The matching definition is the existing OPC parent, so it is dropped and the
                    // rest is reversed into top-down order. Example: parent chain A, B, P with P
                    // matching gives [A, B, P], then [A, B], returned as [B, A], so B is created
                    // under the parent and A under B.
                    if ((int)current.Type == opcParentType
                        && current.UserID == opcParentSubType)
                    {
                        p.RemoveAt(p.Count - 1);
                        return p.Reverse();
                    }
                    else
                    {
                        // Template definitions and names starting with '*' end a path.
                        if (current.Type == ObjectType.Template
                            || current.Name.FirstOrDefault() == '*')
                        {
                            continue;
                        }
                        // Because && binds before ||, a definition of the sought type with a
                        // different user ID is climbed through only when it is a Regime; for other
                        // types that path is dropped.
                        if ((int)current.Type != opcParentType
                            || current.Type == ObjectType.Regime
                            && current.UserID != opcParentSubType)
                        {
                            foreach (var parent in current.Parents)
                            {
                                newPaths.Add(new List<IObjectDefinition>(p) { parent });
                            }
                        }

                    }
                }

                paths = newPaths;
            }
            return null;
        }

        /// <summary>
        /// Returns an empty list when template is directly under the sought definition, which puts
        /// the object straight under the OPC parent. This direct check ignores parentTemplate.
        /// Otherwise it returns the intermediate levels from a search limited to 20 steps, or null
        /// when none is found.
        /// </summary>
        private List<IObjectDefinition> GetOpcPath(
	        int opcParentType, int opcParentSubType,
	        IObjectDefinition template, IObjectDefinition parentTemplate)
        {
            List<IObjectDefinition> path = new List<IObjectDefinition>();
            var directParent = template.Parents.FirstOrDefault(
                p => (int)p.Type == opcParentType
                    && p.UserID == opcParentSubType);
            if (directParent != null)
            {
                return path;
            }

            var found = FindOPCPath(opcParentType, opcParentSubType, template,
                parentTemplate, 20);
            if (found == null)
            {
                return null;
            }

            return found.ToList();
        }

        /// <summary>
        /// The first non-deleted incoming link marked for OPC takes precedence over the tree
        /// parent.
        /// </summary>
        private static IObjectBase GetOpcParent(IObjectBase obj)
        {
            foreach (var link in obj.IncomingLinks)
            {
                if (!link.IsDeleted() && link.IsForOpc())
                {
                    return link.From;
                }
            }
            return obj.Parent();
        }

        /// <summary>
        /// Returns true only when a parent exists and the dictionary relates the parent's
        /// definition to the object's definition.
        /// </summary>
        private bool GetObjectOpcTemplate(
            IObjectBase obj,
            out IObjectBase opcParent,
            out IObjectRelation template)
        {
            template = null;

            opcParent = GetOpcParent(obj);
            if (opcParent != null)
            {
                if (_dic == null)
                {
                    return false;
                }
                template = _dic.RelationBetweenObjects(opcParent.Definition, obj.Definition);
                // The relation was looked up against the immediate OPC parent. opcParent is now
                // replaced by the nearest ancestor that owns its OPC object, which may lie further
                // up or be null.
                opcParent = FindOpcParent(obj);
            }

            return template != null;
        }

        /// <summary>
        /// Throws when there is no relation or when the object's definition has no OPC template.
        /// </summary>
        private string ObjectNameTemplate(IObjectBase obj, IObjectRelation relation)
        {
            if (relation is null)
            {
                throw new InvalidOperationException("Между объектом и его родителем нет связи");
            }

            var opcObjectTemplate = obj.Definition;
            if (opcObjectTemplate.OPCObject == null)
            {
                throw new InvalidOperationException(
                    "Для объекта не задан шаблонный объект OPC");
            }
            var name = opcObjectTemplate.PrintName;
            // A template that allows a single number, or a zero width, gives the plain print name
            // without a placeholder.
            if (opcObjectTemplate.OPCObject.MinNum == opcObjectTemplate.OPCObject.MaxNum
                || opcObjectTemplate.SubType.OPCMinNumberWidth == 0)
            {
                return name;
            }
            else
            {
                // Builds a format string, not a final name. For example, width 3 gives
                // "Name_{0:D3}", which becomes "Name_007" for number 7. The placeholder is left
                // for GenerateNameAndNumber to fill once the number is checked against the
                // siblings, or a free number is known.
                return $"{name}_{{0:D{opcObjectTemplate.SubType.OPCMinNumberWidth}}}";
            }
        }

        /// <summary>
        /// Creates the object's OPC object under its OPC parent's object, or under the address
        /// space root when there is no OPC parent. In between, it finds or creates each
        /// intermediate template level from GetOpcPath, numbering it by MinNum and naming it by
        /// PrintName. Each level becomes the owner of the next. The return code names the step that
        /// failed.
        /// </summary>
        private EAddTemplateObject AddTemplateObject(
            IObjectBase obj,
            out string fullName,
            IObjectBase opcParent,
            IObjectRelation template,
            ref string error)
        {
            IObject opcParentObject = null;

            int opcParentType;
            int opcParentSubType;

            bool result = true;
            fullName = string.Empty;
            if (opcParent != null)
            {
                opcParentObject = opcParent.OpcObject;
                if (opcParent.Definition.OPCObject == null)
                {
                    error = "Для родителя объекта не задан ОРС шаблон объекта";
                    return EAddTemplateObject.OPCObjectNull;
                }
                opcParentType = (int)opcParent.Definition.OPCObject.Type;
                opcParentSubType = opcParent.Definition.OPCObject.UserID;
            }
            else
            {
                opcParentObject = _pluginSpace.Root;
                // The -1/0 pair marks the root case, so no template path is searched.
                opcParentType = -1;
                opcParentSubType = 0;
            }


            List<IObjectDefinition> path = null;
            if (opcParentType != -1 || opcParentSubType != 0)
            {
                path = GetOpcPath(opcParentType, opcParentSubType,
                    obj.Definition.OPCObject, obj.Definition.OPCParentObject);
                if (path == null)
                {
                    error = "В ОРС шаблоне нет предка с типом родительского объекта";
                    return EAddTemplateObject.GetOPCPath;
                }
            }

            if (path != null)
            {
                foreach (var p in path)
                {
                    result = Add(opcParentObject, p, p.MinNum, p.PrintName, out var added, out fullName, out error);
                    if (!result)
                    {
                        break;
                    }
                    opcParentObject = added;
                }
                if (!result)
                {
                    return EAddTemplateObject.ErrOPCAddObject;
                }
            }

            // A number below -1 counts as unset. It becomes NO_OBJECT_NUMBER so that a free number
            // is allocated, and afterwards the assigned number is written back unless the
            // definition is a logical object.
            var number = obj.GetNumber(1);
            var generateNumber = number < -1;
            if (generateNumber)
            {
                number = NO_OBJECT_NUMBER;
                obj.SetNumber(number);
            }


            var name = ObjectNameTemplate(obj, template);
            if(!PrepareAddProperties(obj, out List<ObjectPropertyArg> props, ref error))
            {
                return EAddTemplateObject.PrepareAddProperties;
            }
            result = Add(opcParentObject, obj, number, name, out fullName, out error);
            if (!result)
            {
                return EAddTemplateObject.ErrOPCAddObject;
            }

            if (generateNumber && !obj.Definition.IsLogicalObject())
            {
                obj.SetNumber(obj.OpcObject.Number);
            }

            return EAddTemplateObject.Good;
        }

        private void Add(IObject owner, List<ObjectPropertyArg> properties)
        {
            foreach (var p in properties)
            {
                _pluginSpace.AddProperty(owner, p.PropertyDefinition, p.Value);
            }
        }

        /// <summary>
        /// Finds or creates the object built from its definition's OPC template. A child of owner
        /// with the same definition ID and the requested number is reused. If the model object is
        /// still unbound, its values, timestamps and qualities are written into the matching OPC
        /// properties and the object is then bound. Because the lookup uses the requested number,
        /// NO_OBJECT_NUMBER matches only a child numbered -1. Any exception returns false with the
        /// message in error.
        /// </summary>
        private bool Add(IObject owner, IObjectBase obj, int number, string name,
            out string fullName, out string error)
        {
            try
            {
                int objectNumber = number;
                error = null;
                var opcDefinition = obj.Definition.OPCObject;
                var existing = owner.Children.FirstOrDefault(
                    c => c.Definition.ID == opcDefinition.ID
                    && c.Number == number);

                if (existing != null)
                {
                    fullName = existing.FullName;
                    // Объект есть в ОРС. Надо назначить свойства
                    if (obj.OpcObject == null)
                    {
                        // устанавливаем свойства
                        if (PrepareAddProperties(obj, out List<ObjectPropertyArg> props, ref error))
                        {
                            foreach (var p in props)
                            {
                                // The null-conditional skips property IDs that the existing object
                                // does not return.
                                existing
                                    .PropertyByID(p.PropertyDefinition.ID)
                                    ?.Set(this, p.Value, p.Timestamp, (short)p.Quality, false, true);
                            }
                            obj.OpcObject = existing;
                            SetPropertiesOPCIDs(obj);
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    // The object is already bound, so nothing changes.
                    return true;
                }

                // The name is generated only for a new object, because the number may still be
                // adjusted or allocated.
                var n = GenerateNameAndNumber(name, ref objectNumber, opcDefinition, owner);
                // Объекта нет в ОРС - создаем
                // подготавливаем список свойств для инициализации
                if (!PrepareAddProperties(obj, out List<ObjectPropertyArg> properties, ref error))
                {
                    fullName = string.Empty;
                    return false;
                }
                var added = _pluginSpace.AddObject(owner, opcDefinition, n,
                    objectNumber, properties);
                // A null result from the address space fails with an empty error.
                if (added == null)
                {
                    fullName = string.Empty;
                    error = string.Empty;
                    return false;
                }
                obj.OpcObject = added;
                SetPropertiesOPCIDs(obj);

                fullName = added.FullName;
                error = string.Empty;
                return true;
            }
            catch(Exception e)
            {
                error = e.Message;
                fullName = null;
                return false;
            }
        }

        /// <summary>
        /// Binds each model property that carries an OPC property ID to the property with that ID
        /// on the bound OPC object. It does nothing for a null or unbound object.
        /// </summary>
        private void SetPropertiesOPCIDs(IObjectBase obj)
        {
            if (obj is null || obj.OpcObject == null)
            {
                return;
            }
            foreach (var property in obj.Properties
                .Where(p => p.Definition.OPCPropertyID != -1))
            {
                property.OpcProperty = obj.OpcObject.PropertyByID(property.Definition.OPCPropertyID);
            }
        }

        /// <summary>
        /// Finds or creates an intermediate template level. It reuses a child with the same
        /// definition ID and number, and otherwise creates one with a generated name and number and
        /// no properties. Returns false when the instance is null or when an exception occurs.
        /// </summary>
        private bool Add(IObject owner, IObjectDefinition definition, int number, string name,
            out IObject instance,
            out string fullName, out string error)
        {
            try
            {
                int objectNumber = number;
                instance = owner.Children.FirstOrDefault(
                    c => c.Definition.ID == definition.ID
                    && c.Number == number);

                if (instance == null)
                {
                    var n = GenerateNameAndNumber(name, ref objectNumber, definition, owner);
                    // Объекта нет в ОРС - создаем
                    instance = _pluginSpace.AddObject(owner, definition, n,
                        string.Empty, true, objectNumber);
                }
                fullName = instance != null ? instance.FullName : string.Empty;
                error = string.Empty;
                return instance != null;
            }
            catch (Exception e)
            {
                error = e.Message;
                instance = null;
                fullName = null;
                return false;
            }
        }

        /// <summary>
        /// A requested number is kept unless a conflicting sibling holds it, and the name is then
        /// formatted with the final number. Example: "Name_{0:D3}" with a free number 7 gives
        /// "Name_007". If 7 is taken and the address space offers 8, the result is "Name_008".
        /// objectNumber returns the number actually used.
        /// </summary>
        private string GenerateNameAndNumber(
            string name,
            ref int objectNumber,
            IObjectDefinition objDef,
            IObject owner)
        {
            string n;
            if (objectNumber != NO_OBJECT_NUMBER)
            {
                CheckAndAdjustNumber(ref objectNumber, objDef, owner);
                n = string.Format(name, objectNumber);
            }
            else
            {
                objectNumber = _pluginSpace.GetFreeObjectNumber(owner, objDef);
                // The address space answers -1 when the type has no free number left.
                if (objectNumber == -1)
                {
                    throw new InvalidOperationException($"Нет свободных номеров для объектов указанного типа: {objDef.Name}");
                }
                n = string.Format(name, objectNumber);
            }
            return n;
        }

        /// <summary>
        /// Keeps the number when the definition's range holds fewer than two numbers; for example
        /// MinNum 1 and MaxNum 1 give 1 - 1 + 1 = 1. Otherwise the number is replaced with a free
        /// one only if a sibling already uses it.
        /// </summary>
        private void CheckAndAdjustNumber(ref int objectNumber, IObjectDefinition definition, IObject owner)
        {
            if (definition.MaxNum - definition.MinNum + 1 < 2)
            {
                return;
            }
            var number = (short)objectNumber;
            switch (definition.Type)
            {
                // For Module and Line, any sibling of the same type conflicts; for other types the
                // sibling must also have the same user ID.
                case ObjectType.Module:
                case ObjectType.Line:
                    if (owner.Children.FirstOrDefault(
                        o => o.Definition.Type == definition.Type
                        && o.Number == number) == null)
                    {
                        return;
                    }
                    break;
                default:
                    if (owner.Children.FirstOrDefault(
                        o => o.Definition.Type == definition.Type 
                        && o.Definition.UserID == definition.UserID
                        && o.Number == number) == null)
                    {
                        return;
                    }
                    break;
            };
            objectNumber = _pluginSpace.GetFreeObjectNumber(owner, definition);
        }

        /// <summary>
        /// Builds the OPC property arguments from each property's value, timestamp and quality. A
        /// property already bound to an OPC property is skipped, as is one whose OPC ID has no
        /// definition in the address space dictionary, and in both cases a message is appended to
        /// error. The method returns true in every case, so skips are visible only through error.
        /// </summary>
        private bool PrepareAddProperties(IObjectBase obj,
            out List<ObjectPropertyArg> properties,
            ref string error)
        {
            properties = new List<ObjectPropertyArg>(obj.Properties.Count());
            foreach (var p in obj.Properties)
            {
                if (p.Definition.OPCPropertyID != -1 && p.OpcProperty != null)
                {
                    error += $"Свойство {p.Definition.Name} уже было создано";
                    continue;
                }
                var d = _pluginSpace.Dictionary.GetPropertyByID(p.Definition.OPCPropertyID);
                if (d == null)
                {
                    error += $"Для свойства {p.Definition.Name} не найдено определение в справочнике OPC (id = {p.Definition.OPCPropertyID}";
                    continue;
                }
                properties.Add(new ObjectPropertyArg()
                {
                    PropertyDefinition = d,
                    Value = p.GetValueAsObject(),
                    Timestamp = p.Timestamp,
                    Quality = p.Quality
                });
            }
            return true;
        }
    }

    /// <summary>
    /// Outcome codes of AddTemplateObject. AddObject treats Good and SetPropertiesOPCIDs as
    /// success.
    /// </summary>
    internal enum EAddTemplateObject
    {
        Good,
        ErrOPCAddObject,
        GetOPCPath,
        StopServer,
        OPCObjectNull,
        SetPropertiesOPCIDs,
        PrepareAddProperties,
    }
}
