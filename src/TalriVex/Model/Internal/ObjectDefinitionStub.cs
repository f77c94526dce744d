/*
 * Null object for IObjectDefinition: every string reads "Null", the type is Server, and each
 * collection starts empty. ModelBase.GetNullObjectDefinition caches one instance, and ObjectStub
 * uses it as its Definition.
 */
using System;
using System.Collections.Generic;
using Grid;

namespace TalriVex.Model.Internal
{
	class ObjectDefinitionStub : IObjectDefinition
	{
		#region IObjectDefinition
		public int ID
		{
			get; private set;
		}

		public string Name
		{
			get; private set;
		}

		public string PrintName
		{
			get; private set;
		}

		public OPCBase.IObjectDefinition OPCObject
		{
			get; private set;
		}

		public OPCBase.IObjectDefinition OPCParentObject
		{
			get; private set;
		}

		public int? OPCNumber
		{
			get; private set;
		}

		public string Description
		{
			get; private set;
		}

		public ObjectType Type
		{
			get; private set;
		}

		public IObjectSubtypeDefinition SubType
		{
			get; private set;
		}

		public string ImageFile
		{
			get; private set;
		}

		public IEnumerable<IPropertyDefinition> Properties
		{
			get; private set;
		}

		public IEnumerable<IPropertyDefinition> PropertiesStatic
		{
			get; private set;
		}

		public IEnumerable<ITag> Tags
		{
			get; private set;
		}

		public int SortGroup
		{
			get; private set;
		}

		public IEnumerable<IObjectRelation> Relations
		{
			get; private set;
		}

		public IEnumerable<IObjectRelation> IncomingRelations
		{
			get; private set;
		}

		public IEnumerable<IObjectRelation> OriginalRelations
		{
			get { return Relations; }
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Relations and IncomingRelations point at one list, and so do Properties and
		/// PropertiesStatic, so OriginalRelations also returns that same relations list. ID stays
		/// 0, and OPCObject, OPCParentObject and OPCNumber stay null.
		/// </summary>
		public ObjectDefinitionStub()
		{
			Relations = new List<IObjectRelation>();
			IncomingRelations = Relations;

			Properties = PropertiesStatic = new List<IPropertyDefinition>();
			Tags = new List<ITag>();
			PrintName = ImageFile = Description = Name = "Null";
			Type = ObjectType.Server;
			// This runs after Name is set to "Null", so the subtype gets "Null" for both of its
			// names. If this line moved above the string assignment, it would receive null names.
			SubType = new ObjectSubtypeDefinition(0, Name, Name, 2);
		}
		#endregion
	}
}
