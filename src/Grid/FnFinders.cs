using System;
using System.Collections.Generic;
using System.Linq;

namespace Grid
{
    public static class FnFinders
    {
        /// <summary>
        /// Найти аналоговое устройство в конфигурации.
        /// </summary>
        /// <param name="owner">Место поиска</param>
        /// <param name="childSample">Образец для поиска</param>
        /// <returns>Найденный класс либо null</returns>
        public static IObjectBase FindAnalog(IObjectBase owner, IObjectBase childSample)
        {
            return FindAnalog(owner, childSample.Definition, childSample.GetNumber(1), childSample.Name);
        }

        /// <summary>
        /// Найти аналоговое устройство в конфигурации.
        /// </summary>
        /// <param name="owner">Место поиска</param>
        /// <param name="definition">Прототип</param>
        /// <param name="number">Номер</param>
        /// <param name="nodeName">Имя</param>
        /// <returns>Найденный класс либо null</returns>
        public static IObjectBase FindAnalog(IObjectBase owner, IObjectDefinition definition, int number, string nodeName)
        {
            // Children are copied into an array because the list is read up to twice.
            var childs = owner.Children(Relation.Contains).ToArray();
            // The first pass matches on the prototype. A negative number means any number;
            // otherwise the child's number 1 must be equal too.
            foreach (var child in childs)
                if (child.Definition == definition)
                    if (number < 0 || child.GetNumber(1) == number)
                        return child;

            IObjectBase similarObject = null;

            // The second pass matches on name and is used only when the first pass finds nothing
            // and a name is given.
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                foreach (var child in childs)
                {
                    if (child.Name != nodeName) continue;
                    
                    // If no child with that name also has the right number, the last child with
                    // that name is returned, so a name alone is enough.
                    similarObject = child;
                    if (number < 0 || child.GetNumber(1) == number)
                        return child;
                }
            }

            return similarObject;
        }


        #region FindChild по разным параметрам
        /// <summary>
        /// Ищет дочерний объект по ссылкам заданного объекта
        /// </summary>
        /// <param name="Object">Заданный объект (с нее начинается поиск</param>
        /// <param name="child">Искомый объект</param>
        /// <param name="depth">Глубина поиска</param>
        /// <returns>Возвращает объект</returns>
        public static IObjectBase FindChild(this IObjectBase Object, IObjectBase child, int depth = 0)
        {
            // These finders pass depth - 1 because FinderObject already checks the object's direct
            // children. With depth 0 or 1, only direct children are checked.
            return FinderObject<IObjectBase, IObjectBase>.Find(Object, child, ChildrensObject, (o, expect) => o == expect, depth - 1);
        }

        /// <summary>
        /// Ищет дочерний объект по своему Definition.Type
        /// </summary>
        /// <param name="Object">Заданный объект (с нее начинается поиск</param>
        /// <param name="objectType">Объект, у которого Definition.Type = objectType</param>
        /// <param name="depth">Глубина поиска</param>
        /// <returns>Возвращает объект</returns>
        public static IObjectBase FindChild(this IObjectBase Object, ObjectType objectType, int depth = 0)
        {
            return FinderObject<IObjectBase, ObjectType>.Find(Object, objectType, ChildrensObject, (o, expect) => o.Definition.Type == expect, depth - 1);
        }

        /// <summary>
        /// Ищет дочерний объект по своему Definition.Type и Definition.SubType
        /// </summary>
        /// <param name="Object">Заданный объект (с нее начинается поиск</param>
        /// <param name="objectType">Объект, у которого Definition.Type = objectType</param>
        /// <param name="objectSubtype">Объект, у которого Definition.SubType = objectSubtype</param>
        /// <param name="depth">Глубина поиска</param>
        /// <returns>Возвращает объект</returns>
        public static IObjectBase FindChild(this IObjectBase Object, ObjectType objectType, ObjectSubtype objectSubtype, int depth = 0)
        {
            return FinderObject<IObjectBase, Tuple<ObjectType, ObjectSubtype>>.Find(Object, Tuple.Create(objectType, objectSubtype), ChildrensObject, IsObjectTypeAndSubtype, depth - 1);
        }

        /// <summary>
        /// Ищет дочерний объект по параметру  Definition.TagId==tagid
        /// </summary>
        /// <param name="Object">Заданный объект (с нее начинается поиск</param>
        /// <param name="tagid">Значение параметра TagID</param>
        /// <param name="depth">Глубина поиска</param>
        /// <returns>Возвращает объект</returns>
        public static IObjectBase FindChildByTag(this IObjectBase Object, TagID tagid, int depth = 0)
        {
            return FinderObject<IObjectBase, TagID>.Find(Object, tagid, ChildrensObject, (o, tag) => o.CheckTag(tag), depth - 1);
        }

        /// <summary>
        /// Ищет дочерний объект по параметру  Definition.TagId==tags
        /// </summary>
        /// <param name="object">Заданный объект (с нее начинается поиск</param>
        /// <param name="tags">Значения параметра TagID</param>
        /// <param name="depth">Глубина поиска</param>
        /// <param name="strictCondition">AND (true) or OR (false) условия для каждого TagID</param>
        /// <returns>Возвращает объект</returns>
        public static IEnumerable<IObjectBase> FindChildrenByTags(this IObjectBase @object, IEnumerable<TagID> tags, int depth = 0, bool strictCondition = true)
        {
            // Unlike the single-result finders, depth is not reduced here, because FinderObjects
            // reduces it itself. With strictCondition every tag must match; otherwise any one tag
            // is enough. An empty tag list therefore matches every object in strict mode and none
            // in the other mode.
            return FinderObjects<IObjectBase, IEnumerable<TagID>>.Find(@object, tags, ChildrensObject, (o, expect) => strictCondition ? expect.All(o.CheckTag) : expect.Any(o.CheckTag), depth);
        }

        /// <summary>
        /// Ищет дочерний объект по параметру  Definition
        /// </summary>
        /// <param name="Object">Заданный объект (с нее начинается поиск</param>
        /// <param name="def">Значения параметра Definition</param>
        /// <param name="depth">Глубина поиска</param>
        /// <returns>Возвращает объект</returns>
        public static IObjectBase FindChildByDefinition(this IObjectBase Object, IObjectDefinition def, int depth = 0)
        {
            return FinderObject<IObjectBase, IObjectDefinition>.Find(Object, def, ChildrensObject, (o, expect) => o.Definition == expect, depth - 1);
        }

        public static IObjectBase FindChildByDefinition(this IObjectBase Object, int def, int depth = 0)
        {
            return FinderObject<IObjectBase, int>.Find(Object, def, ChildrensObject, (o, expect) => o.Definition.ID == expect, depth - 1);
        }

        public static IPropertyBase FindProperty(this IObjectBase Object, PropertyType val, int depth = 0)
        {
            // For properties the depth is not reduced: with depth 0 only the object's own
            // properties are searched, and with depth 1 the linked objects' properties are
            // searched too.
            return FinderObject<IPropertyBase, PropertyType>.Find(Object, val, o => o.Properties, (property, expect) => property.Definition.Type == expect, depth);
        }

        public static IPropertyBase FindPropertyByIDorTag(IObjectBase Object, int propertyID, TagID Tag = TagID.AnyTag, int depth = 0)
        {
            return FinderObject<IPropertyBase, Tuple<int, TagID>>.Find(Object, Tuple.Create(propertyID, Tag), o => o.Properties, IsPropertyTagOrID, depth);
        }

        public static IPropertyBase FindPropertyByBaseIDorTag(IObjectBase Object, int propertyID, TagID Tag = TagID.AnyTag, int depth = 0)
        {
            return FinderObject<IPropertyBase, Tuple<int, TagID>>.Find(Object, Tuple.Create(propertyID, Tag), o => o.Properties, IsPropertyTagOrBaseID, depth);
        }

        /// <summary>
        /// Ищет дочерний объект по своему Definition.ID == objectID
        /// </summary>
        /// <param name="Object">Заданный объект (с нее начинается поиск</param>
        /// <param name="objectID">Объект, у которого Definition.ID = objectID</param>
        /// <param name="depth">Глубина поиска</param>
        /// <returns>Возвращает объект</returns>
        public static IObjectBase FindChildByDefinitionId(IObjectBase Object, int objectID, int depth = 0)
        {
            return FinderObject<IObjectBase, int>.Find(Object, objectID, ChildrensObject, (o, expect) => o.Definition.ID == expect, depth - 1);
        }

        public static IObjectBase FindChildById(IObjectBase Object, int objectID, int depth = 0)
        {
            return FinderObject<IObjectBase, int>.Find(Object, objectID, ChildrensObject, (o, expect) => o.Id == expect, depth - 1);
        }

        public static IPropertyBase FindPropertyByTag(IObjectBase Object, TagID tagid, int depth = 0)
        {
            return FinderObject<IPropertyBase, TagID>.Find(Object, tagid, o => o.Properties, (property, expect) => property.CheckTag(expect), depth);
        }
        #endregion

        #region nested classes
        /// <summary>
        /// Класс для поиска объектов
        /// </summary>
        /// <typeparam name="Tres">Типн результата</typeparam>
        /// <typeparam name="Tpar">Типн параметра</typeparam>
        internal class FinderObject<Tres, Tpar> where Tres : class
        {
            /// <summary>
            /// Метод возвращает все объекты контролируемые объектом Object типа Tres
            /// </summary>
            /// <param name="Object">Заданный объект</param>
            public delegate IEnumerable<Tres> TEnumerator(IObjectBase Object);
            /// <summary>
            /// Делегат для сравнения объекта Object c Tpar
            /// </summary>
            /// <param name="Object">Текущий объект</param>
            /// <param name="par">Значение, по которому осуществляется поиск</param>
            /// <returns>true, если объект соответствует значению</returns>
            public delegate bool TEqualler(Tres Object, Tpar par);
            

            /// <summary>
            /// Ищет дочерний объект по заданному критерию
            /// </summary>
            /// <param name="Object">Заданный объект (с нее начинается поиск</param>
            /// <param name="param">Искомый объект</param>
            /// <param name="enumerator">Метод возвращающий все Tres объекты, контролируемые объеком Object</param>
            /// <param name="equaller">Метод для сравнения полей Object с param</param>
            /// <param name="depth">Глубина поиска. параметр глобальный, объявлен среди параметров потому что используется несколько раз</param>
            /// <returns>Возвращает объект типа Tres</returns>
            public static Tres Find(IObjectBase Object, Tpar param, TEnumerator enumerator, TEqualler equaller, int depth)
            {
                if (Object != null)
                {
                    foreach (var o in enumerator(Object))
                        if (equaller(o, param))
                            return o;

                    // The search checks this level fully before following links, and depth counts
                    // how many link levels are followed. The first match found is returned.
                    if (depth-- > 0)
                    {
                        foreach (var l in Object.Links)
                        {
                            // Nothing keeps track of objects already visited, so depth is the only
                            // thing that ends the search when links form cycles.
                            var o = Find(l.To, param, enumerator, equaller, depth);
                            if (o != null)
                                return o;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Класс для поиска объектов
        /// </summary>
        /// <typeparam name="Tres">Типн результата</typeparam>
        /// <typeparam name="Tpar">Типн параметра</typeparam>
        internal class FinderObjects<Tres, Tpar> where Tres : class
        {
            /// <summary>
            /// Метод возвращает все объекты контролируемые объектом Object типа Tres
            /// </summary>
            /// <param name="object">Заданный объект</param>
            public delegate IEnumerable<Tres> TEnumerator(Tres @object);
            
            /// <summary>
            /// Делегат для сравнения объекта Object c Tpar
            /// </summary>
            /// <param name="object">Текущий объект</param>
            /// <param name="par">Значение, по которому осуществляется поиск</param>
            /// <returns>true, если объект соответствует значению</returns>
            public delegate bool TEqualler(Tres @object, Tpar par);

            /// <summary>
            /// Ищет дочерние объекты по заданному критерию
            /// </summary>
            /// <param name="object">Заданный объект (с нее начинается поиск</param>
            /// <param name="param">Искомые значения</param>
            /// <param name="enumerator">Метод возвращающий все объекты типа Tres, контролируемые объектом Object</param>
            /// <param name="equaller">Метод для сравнения полей Object с param</param>
            /// <param name="depth">Глубина поиска. параметр глобальный, объявлен среди параметров потому что используется несколько раз</param>
            /// <returns>Возвращает объекты типа Tres</returns>
            public static IEnumerable<Tres> Find(Tres @object, Tpar param, TEnumerator enumerator, TEqualler equaller, int depth)
            {
                var arrayRes = new List<Tres>();
                // Depth is reduced before anything is done, so depth 1 collects matches among the
                // direct children only, and depth 0 or less does the same.
                depth--;
                
                if (@object == null)
                    return arrayRes;

                foreach (var o in enumerator(@object))
                {
                    if (equaller(o, param))
                        arrayRes.Add(o);
                    //исключаем повторное включение одних и тех же пропертей, прописанных рекурсивно относительно друг друга.
                    if (depth <= 0) continue;
                    // A match is still searched below it, so the result can hold objects from
                    // several levels. An object reached by two paths is added twice.
                    arrayRes.AddRange(Find(o, param, enumerator, equaller, depth));
                }

                return arrayRes;
            }
        }
        #endregion

        #region private static methods

        private static bool IsObjectTypeAndSubtype(IObjectBase Object, Tuple<ObjectType, ObjectSubtype> expect)
        {
            // The subtype is compared through its ID with an ObjectSubtype value.
            return Object.Definition.Type == expect.Item1 && Object.Definition.SubType.ID == expect.Item2;
        }

        private static IEnumerable<IObjectBase> ChildrensObject(IObjectBase Object)
        {
            return Object.Links.Select(l => l.To);
        }

        private static bool IsPropertyTagOrBaseID(IPropertyBase property, Tuple<int, TagID> expect)
        {
            // AnyTag or Undefined turns the tag test off, so only the id has to match.
            return property.Definition.BaseID == expect.Item1 && (expect.Item2 == TagID.AnyTag || expect.Item2 == TagID.Undefined || property.CheckTag(expect.Item2));
        }

        private static bool IsPropertyTagOrID(IPropertyBase property, Tuple<int, TagID> expect)
        {
            return property.Definition.ID == expect.Item1 && (expect.Item2 == TagID.AnyTag || expect.Item2 == TagID.Undefined || property.CheckTag(expect.Item2));
        }
        #endregion
    }
}
