using System.Collections.Generic;
using System.Linq;

namespace Grid
{
	/// <summary>
	/// Утилиты для работы с пространством объектов
	/// </summary>
	public static class AddressSpaceUtils
	{
		/// <summary>
		/// Создает родительский каталог (Area), если он отсутствует
		/// </summary>
		/// <param name="addressSpace">Пространство объектов</param>
		/// <param name="addPoint">Точка добавления</param>
		/// <param name="keyObject">Добавляемый объект</param>
		/// <returns>Родительский каталог</returns>
		private static IObject CreateParent(IAddressSpace2 addressSpace, IAddressSpaceReaderWriterPoint addPoint, IObject keyObject)
		{
			var tempObjAreaFather = addressSpace.Root.ServerObject();

			// UpPathToServer yields the nearest parent first, so Reverse creates the outermost
			// folder first and each later one under it. The keyObject itself is not in the
			// sequence. If its parent is a Server or Area the loop does not run and the root
			// server object is returned.
			foreach (var obj in UpPathToServer(keyObject).Reverse())
			{
				var tempObj = addressSpace.ObjectById(obj.Id);

				if (tempObj == null)
				{
					tempObj = AddObjectAndProperties(addressSpace, addPoint, tempObjAreaFather, obj);
				}

				tempObjAreaFather = tempObj;

				// This runs even for folders that already existed, so any of their required
				// children that are missing are filled in.
				AddRequiredSubObjects(addressSpace, addPoint, tempObj, obj);
			}

			return tempObjAreaFather;
		}

		/// <summary>
		/// Добавляет объекты в пространство объектов
		/// </summary>
		/// <param name="addressSpace">Пространство объектов</param>
		/// <param name="addPoint">Точка записи</param>
		/// <param name="parent">Родительский объект</param>
		/// <param name="keyObject">Добавляемый объект</param>
		/// <returns>Объект созданный в пространстве объектов</returns>
		private static IObject AddObjectAndAllRelatedObjects(IAddressSpace2 addressSpace, IAddressSpaceReaderWriterPoint addPoint, IObject parent, IObject keyObject) {
			var obj = addressSpace.ObjectById(keyObject.Id);

			//Если объект уже есть то связи тоже есть
			if (obj != null)
				return obj;

			// The object must exist before its links are followed. Then a link that leads back to
			// it finds it through ObjectById and returns at once instead of recursing without end.
			obj = AddObjectAndProperties(addressSpace, addPoint, parent, keyObject);

			// Non-Basic links may point anywhere in the tree, so each linked object gets its own
			// parent chain and is then copied with its own links.
			foreach (var link in keyObject.IncomingLinks.Where(l => l.Relation != Relation.Basic))
			{
				var tempObjAreaFather = CreateParent(addressSpace, addPoint, link.From);
				var tempObjKey = AddObjectAndAllRelatedObjects(addressSpace, addPoint, tempObjAreaFather, link.From);
				addPoint.AddLink(tempObjKey, obj, link.Relation);
			}

			foreach (var link in keyObject.Links.Where(l => l.Relation != Relation.Basic))
			{
				var tempObjAreaFather = CreateParent(addressSpace, addPoint, link.To);
				var tempObjKey = AddObjectAndAllRelatedObjects(addressSpace, addPoint, tempObjAreaFather, link.To);
				addPoint.AddLink(obj, tempObjKey, link.Relation);
			}

			// Basic links are treated as containment. The target is created under obj, with no
			// parent chain built for it.
			foreach (var link in keyObject.Links.Where(l => l.Relation == Relation.Basic))
			{
				AddObjectAndAllRelatedObjects(addressSpace, addPoint, obj, link.To);
			}

			return obj;
		}

		/// <summary>
		/// Добавляет в пространство новый объект и его свойства
		/// </summary>
		/// <param name="addressSpace">Пространство объектов</param>
		/// <param name="addPoint">Точка записи</param>
		/// <param name="parent">Объект родительский</param>
		/// <param name="obj">Объект, который будет созданы</param>
		/// <returns>Созданный объект</returns>
		private static IObject AddObjectAndProperties(IAddressSpace2 addressSpace, IAddressSpaceReaderWriterPoint addPoint, IObject parent, IObject obj)
		{
			// Calling this again for an existing Id creates nothing. Properties are copied only
			// when the object is newly created, never merged into one that already exists.
			var createdObj = addressSpace.ObjectById(obj.Id);

			if (createdObj == null)
			{
				createdObj = addPoint.AddObject(parent, obj.Id, obj.Name, obj.Definition.ID, obj.GetNumber(1));

				foreach (var prop in obj.Properties)
				{
					addPoint.AddProperty(createdObj, prop.Id, prop.Definition.ID, prop.Value, prop.Timestamp);
				}
			}

			return createdObj;
		}

		/// <summary>
		/// Добавляет подчиненные объекты
		/// </summary>
		/// <param name="addressSpace">Пространство объектов</param>
		/// <param name="addPoint">Точка записи</param>
		/// <param name="destinationObject">Объект, в который добавляются подчиненные объекты</param>
		/// <param name="sourceObject">Объект из которого добавляются подчиненные объекты</param>
		private static void AddRequiredSubObjects(IAddressSpace2 addressSpace, IAddressSpaceReaderWriterPoint addPoint, IObject destinationObject, IObject sourceObject)
		{
			foreach (var obj in sourceObject.Links.RequiredLinks(addressSpace.Dictionary)
			                                .Where(l => l.Relation == Relation.Basic)
			                                .Select(l => l.To))
			{
				var tempObj = AddObjectAndProperties(addressSpace, addPoint, destinationObject, obj);

				AddRequiredSubObjects(addressSpace, addPoint, tempObj, obj);
			}
		}

		/// <summary>
		/// Возвращает объекты находящиеся в "пути" объекта к серверу
		/// </summary>
		/// <param name="object">Добавляемый объект</param>
		private static IEnumerable<IObject> UpPathToServer(IObject @object)
		{
			// The walk stops below the first Server or Area ancestor; that ancestor is not
			// returned.
			if (@object != null && @object.Parent.Definition.Type != ObjectType.Server && @object.Parent.Definition.Type != ObjectType.Area)
			{
				yield return @object.Parent;
				foreach (var obj in UpPathToServer(@object.Parent))
				{
					yield return obj;
				}
			}
		}
	}
}
