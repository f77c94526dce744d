/*
 * Base class for model wrappers around one IObject. It keeps the object, redirected to its agent
 * when the object is a device, along with the casket's address space. It offers remove, insert and
 * link helpers that pass their work to that address space, plus a search for other objects linked
 * to the same node.
 */
using Grid;
using TalriVex.Static;
using System;
using System.Collections.Generic;
using TalriVex.Model;
using Thread.Utils;

namespace TalriVex.Model.Internal
{
	public class ModelBase
	{
		#region Constructor
		/// <summary>
		/// FObject must be assigned before the device check, because ObjectSafe reads it. Passing
		/// null or the shared stub leaves FObject null. For a device, FObject is replaced by its
		/// agent whenever AgentForDevice returns one, so Object then means the agent.
		/// </summary>
		protected ModelBase(IObject @object, Casket casket)
		{
			FObject = !ReferenceEquals(@object, GetNullObject()) ? @object : null;
			if (ObjectSafe.Definition.IsDevice())
			{
				var agent = ObjectSafe.AgentForDevice();
				if (agent != null)
				{
					FObject = agent;
				}
			}
			// casket is dereferenced here, so it must not be null.
			FAddressSpace = casket.addressSpace;
			FCasket = casket;
		}
		#endregion
		#region Fields

		private readonly IObject FObject;
		internal readonly IAddressSpaceCommon FAddressSpace;
		protected Casket FCasket;

		private static IObject nullObject;
		public static IObjectDefinition nullObjectDefinition;
		#endregion

		#region Properties
		
		/// <summary>
		/// Creates the stub on first call and returns that same instance afterwards. The
		/// constructor depends on this when it compares by reference.
		/// </summary>
		public static IObject GetNullObject()
		{
			 return nullObject ?? (nullObject = new ObjectStub());
		}

		public static IObjectDefinition GetNullObjectDefinition()
		{
			return nullObjectDefinition ?? (nullObjectDefinition = new ObjectDefinitionStub());
		}

		#region Main properties
		public IObject Object
		{
			get
			{
				return FObject;
			}
		}

		/// <summary>
		/// Never null: it falls back to the shared stub when no object is held.
		/// </summary>
		public IObject ObjectSafe
		{
			get
			{
				return FObject ?? GetNullObject();
			}
		}
		#endregion
		#endregion

		#region Common methods

		#region methods delete
		internal void RemoveObject(IObject node)
		{
			FAddressSpace.RemoveObject(node);
		}

		internal void RemoveLink(ILink link)
		{
			FAddressSpace.RemoveLink(link);
		}

		#endregion

		#region AddNew
		internal IObject InsertNewNode(IObject parent, IObjectDefinition def, int number = 1)
		{
			return FAddressSpace.AddObject(parent, def, number, true, TLTypeInsert.Insert);
		}
		#endregion

		#region Link Objects
		/// <summary>
		/// link for 2 entity
		/// </summary>
		internal void SimpleLinkObjects(IObject parent, IObject child, Relation relation)
		{
			if (parent == null) return;

			var link = child.GetIncomingLinkFrom(parent);
			if (link != null)
			{
				link.Relation = relation;
			}
			else
			{
				FAddressSpace.AddLink(parent, child, relation);
			}
		}
		#endregion

		#region Brothers
		/// <summary>
		/// Lazily yields the From end of each incoming link of physical that is not deleted,
		/// matches parseType, and is not this wrapper's own Object. Each enumeration scans the
		/// links again.
		/// </summary>
		protected IEnumerable<IObject> Brothers(IObject physical, ObjectType parseType)
		{
			foreach (var incomingLink in physical.IncomingLinks)
			{
				if (incomingLink.IsDeleted() || !incomingLink.From.EqualType(parseType) || ReferenceEquals(incomingLink.From, Object)) continue;
				yield return incomingLink.From;
			}
		}
		#endregion
		#endregion		
	}
}
