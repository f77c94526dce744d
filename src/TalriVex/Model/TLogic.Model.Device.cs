/*
 * Wraps an agent object and lets its owning physical device be read or replaced, relinking the
 * agent to the new device and deleting the old device only when no other agent shares it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using TalriVex.Static;
using TalriVex.Model.Internal;

namespace TalriVex.Model
{
	public class Device : ModelBase
	{
		#region Constructor

		public Device(IObject device)
			: base(device, InstanceCasket.GetInstance())
		{
		}
		#endregion
		#region Properties

		public IObject PhysicalSafe
		{
			get
			{
				return Physical ?? ModelBase.GetNullObject();
			}
		}
		
		public IObject Physical
		{
			get
			{
				return ObjectSafe.GetDevice();
			}
			set
			{
				// A null value, a missing object or a missing current device leaves every link
				// unchanged.
				if (value == null) return;
				if (Object == null) return;

				var oldDevice = ObjectSafe.GetDevice();
				if (oldDevice == null) return;

				// Sharing is checked before relinking, while the old device still has its incoming
				// links.
				var isMutual = Brothers().Any();

				var oldLink = Object.GetOutgoingLinkTo(oldDevice);
				if (oldLink != null) RemoveLink(oldLink);
				SimpleLinkObjects(Object, value, Relation.Owner);
				if (!isMutual)
					RemoveObject(oldDevice);
			}
		} 		
		#endregion

		#region private methods

		public IEnumerable<Device> Brothers()
		{
			return Brothers(PhysicalSafe);
		}

		IEnumerable<Device> Brothers(IObject physical)
		{
			// Agents linked to the same physical device, other than this one.
			return from brother in Brothers(physical, ObjectType.Agent) select new Device(brother);
		}
		#endregion
	}
}
