/*
 * Extension methods that search a tree of objects for a child or property matching a tag,
 * predicate, definition or property type. Most delegate to FinderObject.Find, handing it a
 * function that lists one object's candidates and a function that tests a candidate. Find checks
 * every candidate of an object before descending child by child, and returns the first hit or
 * null. The child searches list Children and pass depth minus one, while the property search lists
 * Properties and passes depth unchanged.
 */
using System;
using System.Collections.Generic;
using Grid.Helpers;
using OPCBase;

namespace Grid
{
	public static class FunctFinders
	{
		public static IObject FindChildByTag(this IObject Object, TagID tagid, int depth = 0)
		{
			// Because depth - 1 is passed, depth 0 or 1 checks only direct children, and depth 2
			// also checks grandchildren.
			return FinderObject<IObject, TagID>.Find(Object, tagid, new FinderObject<IObject, TagID>.TEnumerator(ChildrensObject), (IObject o, TagID tag) => o.CheckTag(tag), depth - 1);
		}

		public static IObject FindChild(this IObject Object, Predicate<IObject> condition, int depth = 0)
		{
			return FinderObject<IObject, Predicate<IObject>>.Find(Object, condition, new FinderObject<IObject, Predicate<IObject>>.TEnumerator(ChildrensObject), (IObject o, Predicate<IObject> expect) => expect(o), depth - 1);
		}

		/// <summary>
		/// FnFinders.FindAnalog for objects of both generations.
		/// </summary>
		public static IObject FindAnalog(this IObject owner, IObject childSample)
		{
			// The result goes through as, so a match that is not an IObject comes back null.
			return FnFinders.FindAnalog((IObjectBase)owner, (IObjectBase)childSample) as IObject;
		}

		public static IObjectBase FindChildByTagPath(this IObjectBase Object, TagID[] tags, int depth = 0)
		{
			IObjectBase o = Object;
			// Each tag narrows from the previous match with the same depth; an empty array returns
			// Object itself, and a failed step returns null.
			foreach (TagID t in tags)
			{
				o = FnFinders.FindChildByTag(o, t, depth);
				if (o == null)
				{
					return null;
				}
			}
			return o;
		}

		public static IObject FindChildByDefinition(this IObject Object, IObjectDefinition def, int depth = 0)
		{
			// Matches by reference to the definition instance, while the int overload below
			// compares Definition.ID instead.
			return FinderObject<IObject, IObjectDefinition>.Find(Object, def, new FinderObject<IObject, IObjectDefinition>.TEnumerator(ChildrensObject), (IObject o, IObjectDefinition expect) => object.ReferenceEquals(o.Definition, expect), depth - 1);
		}

		public static IObject FindChildByDefinition(this IObject Object, int def, int depth = 0)
		{
			return FinderObject<IObject, int>.Find(Object, def, new FinderObject<IObject, int>.TEnumerator(ChildrensObject), (IObject o, int expect) => o.Definition.ID == expect, depth - 1);
		}

		public static IProperty FindProperty(this IObject Object, PropertyType val, int depth = 0)
		{
			// Depth is passed as is: 0 checks only this object's own properties, and 1 also checks
			// its children's.
			return FinderObject<IProperty, PropertyType>.Find(Object, val, (IObject o) => o.Properties, (IProperty property, PropertyType expect) => property.Definition.Type == expect, depth);
		}

		public static T FindValue<T>(this IObjectBase Object, PropertyType val, T defValue, int depth = 0)
		{
			IPropertyBase property = FindProperty((IObject)Object, val, depth) as IPropertyBase;
			if (property == null)
			{
				return defValue;
			}
			Type type = typeof(T);
			// Enum targets go through a long first, since Convert.ChangeType cannot convert to an
			// enum type.
			if (type.IsEnum)
			{
				return (T)Enum.ToObject(type, Convert.ToInt64(property.Value));
			}
			return (T)Convert.ChangeType(property.Value, type);
		}

		private static IEnumerable<IObject> ChildrensObject(IObject Object)
		{
			return Object.Children;
		}

		internal class FinderObject<Tres, Tpar> where Tres : class
		{
			public delegate IEnumerable<Tres> TEnumerator(IObject Object);

			public delegate bool TEqualler(Tres Object, Tpar par);

			public static Tres Find(IObject Object, Tpar param, TEnumerator enumerator, TEqualler equaller, int depth)
			{
				if (Object == null)
				{
					return null;
				}
				foreach (Tres res in enumerator(Object))
				{
					if (equaller(res, param))
					{
						return res;
					}
				}
				// The test uses the incoming depth and the children get one less, so recursion
				// stops once a level receives 0 or less.
				if (depth-- > 0)
				{
					foreach (IObject ch in Object.Children)
					{
						Tres r = Find(ch, param, enumerator, equaller, depth);
						if (r != null)
						{
							return r;
						}
					}
				}
				return null;
			}
		}
	}
}
