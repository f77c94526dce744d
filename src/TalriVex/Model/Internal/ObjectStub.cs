/*
 * Null object for IObject: reads return empty lists or the caller's default value, and changes are
 * dropped. ModelBase.GetNullObject caches one shared instance, and ModelBase uses it in place of a
 * missing object, so callers can query it without null checks.
 */
using System;
using System.Collections.Generic;
using Grid;
using Thread.Utils;

namespace TalriVex.Model.Internal
{
	class ObjectStub : IObject
	{
		public int Id { get; set; }

		public int Handle
		{
			get
			{
				return Id;
			}
		}

		public string Name { get; set; }

		public string Description { get; set; }

		/// <summary>
		/// Never null: it returns the shared null object, so climbing from the cached instance
		/// gives back that same instance.
		/// </summary>
		public IObject Parent
		{
			get
			{
				return ModelBase.GetNullObject();
			}
		}

		public IEnumerable<ILink> Links
		{
			get;
			private set;
		}

		public IEnumerable<ILink> IncomingLinks
		{
			get;
			private set;
		}

		public IEnumerable<IObject> Owners
		{
			get;
			private set;
		}

		public IEnumerable<IObject> Children
		{
			get;
			private set;
		}

		public IObjectDefinition Definition
		{
			get;
			private set;
		}

		public IEnumerable<IProperty> Properties
		{
			get;
			private set;
		}

		public int? OPCID { get; set; }

		public ISynchronizable Sync
		{
			get;
			private set;
		}

		/// <summary>
		/// Owners and Children share one list, and Links and IncomingLinks share another.
		/// Definition is the shared null definition, while Sync stays null and Id stays 0.
		/// </summary>
		public ObjectStub()
		{
			Owners = new List<IObject>();
			Children = Owners;
			Properties = new List<IProperty>();
			Links = new List<ILink>();
			IncomingLinks = Links;
			Definition = ModelBase.GetNullObjectDefinition();
			Name = Description = "Null";
		}

		public IProperty PropertyByType(PropertyType propType)
		{
			return null;
		}

		/// <summary>
		/// Always returns the given default, so GetPropertyValue(NumberSection, -1) gives -1.
		/// </summary>
		public object GetPropertyValue(PropertyType property, object defValue)
		{
			return defValue;
		}

		public T GetPropertyValue<T>(PropertyType property, T defValue)
		{
			return defValue;
		}

		/// <summary>
		/// Nothing is stored, and the caller is told the write is Deferred.
		/// </summary>
		public SetValueResult SetPropertyValue(PropertyType property, object newValue)
		{
			return SetValueResult.Deferred;
		}

		public ILink AddChild(IObject child, Relation relation)
		{
			return null;
		}

		/// <summary>
		/// Returns the argument without adding it to Properties.
		/// </summary>
		public IProperty AddProperty(IProperty Property)
		{
			return Property;
		}

		public void AddChildren(IEnumerable<IObject> children)
		{
		}

		public void AddOwner(IObject owner)
		{
		}

		public void RemoveChild(IObject child)
		{
		}

		public void RemoveOwner(IObject owner)
		{
		}

		/// <summary>
		/// None of these events is raised by this class.
		/// </summary>
		public event EventHandler<BeforeDeleteArg> BeforeDelete;

		public event EventHandler<ObjectNameChangedArg> NameChanged;

		public event EventHandler<ObjectDescriptionChangedArg> DescriptionChanged;

		public event EventHandler<ObjectChangedArg> Changed;

		public event EventHandler<ObjectIDChangedArg> IDChanged;

		public string OPCTag { get; set; }
	}
}
