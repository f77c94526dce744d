/*
 * Wraps a controller agent and resolves its physical device controller. Its setters relink that
 * device and the main channel through the ModelBase helpers. Brothers finds other XAgents attached
 * to the same physical device, and RelinkChannels restores the owner and main-branch links to the
 * channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using TalriVex.Static;
using TalriVex.Model.Internal;

namespace TalriVex.Model
{
	public class Controller : ModelBase
	{
		#region Constructor
		public Controller(IObject controllerAgent)
			: base(controllerAgent, InstanceCasket.GetInstance())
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

		/// <summary>
		/// The setter ignores a null value, a missing Object, or a missing current device
		/// controller. isMutual is computed before the link is removed, because Brothers resolves
		/// the physical device through the current link. The old device is deleted only when no
		/// other XAgent still links to it.
		/// </summary>
		public IObject Physical
		{
			get
			{
				return ObjectSafe.GetDeviceController();
			}
			set
			{
				if (value == null) return;
				if (Object == null) return;

				var oldDeviceController = ObjectSafe.GetDeviceController();
				if (oldDeviceController == null) return;

				var isMutual = Brothers().Any();

				var oldLink = Object.GetOutgoingLinkTo(oldDeviceController);
				if (oldLink != null) RemoveLink(oldLink);
				SimpleLinkObjects(Object, value, Relation.Owner);
				if (!isMutual)
					RemoveObject(oldDeviceController);
			}
		}

		/// <summary>
		/// Returns null when the physical device has no static PortUsedEnum property.
		/// </summary>
		public OPCBase.IEnumDefinition PortsEnumDefinition()
		{
			var propPorts = PhysicalSafe.PropertyStaticByType(PropertyType.PortUsedEnum);
			if (propPorts == null) return null;

			return propPorts.ValueEnum;
		}

		#region ChannelMain
		/// <summary>
		/// The getter always builds a new wrapper, even when no main channel is found, in which
		/// case its Object is null. The setter relinks only when the channel differs but always
		/// refreshes the print name.
		/// </summary>
		public ChannelController ChannelMain
		{
			get
			{
				return new ChannelController(FunctController.ChannelMainKP(ObjectSafe));
			}
			set
			{
				if (value == null || value.Object == null) return;

				var oldChannelMain = FunctController.ChannelMainKP(ObjectSafe);
				if (oldChannelMain != value.Object)
				{
					var link = ObjectSafe.GetOutgoingLinkTo(oldChannelMain);
					if (link != null) RemoveLink(link);
					SimpleLinkObjects(ObjectSafe, value.Object, Relation.MainBranch);
				}

				FunctController.PrintNameChannelServer(FCasket.serverName, ObjectSafe, value.Object);
			}
		}
		#endregion

		#region ChannelReserve
		/// <summary>
		/// Unlike ChannelMain, the getter returns null when there is no reserve channel. The setter
		/// only refreshes the print name.
		/// </summary>
		public ChannelController ChannelReserve
		{
			get
			{
				var channelReserve = FunctController.ChannelReserveKP(ObjectSafe);
				if (channelReserve == null) return null;

				return new ChannelController(channelReserve);
			}
			set
			{
				if (value == null || value.Object == null) return;

				FunctController.PrintNameChannelServer(FCasket.serverName, ObjectSafe, value.Object);
			}
		}
		#endregion
		#endregion

		#region private methods
		/// <summary>
		/// The main channel gets an Owner link from the physical device and a MainBranch link from
		/// the agent. The reserve channel gets only the Owner link. SimpleLinkObjects changes the
		/// relation of links that already exist, so repeated calls add nothing.
		/// </summary>
		public void RelinkChannels()
		{
			var channelMain = ChannelMain.Object;
			if(channelMain != null)
			{
				SimpleLinkObjects(PhysicalSafe, channelMain, Relation.Owner);
				SimpleLinkObjects(ObjectSafe, channelMain, Relation.MainBranch);
			}

			var channelReserve = ChannelReserve;
			if (channelReserve != null)
			{
				channelMain = channelReserve.Object;
				SimpleLinkObjects(PhysicalSafe, channelMain, Relation.Owner);
			}
		}

		/// <summary>
		/// Each result is wrapped as a new Controller, which excludes this controller's own object.
		/// </summary>
		public IEnumerable<Controller> Brothers()
		{
			return Brothers(PhysicalSafe);
		}

		IEnumerable<Controller> Brothers(IObject physical)
		{
			return from brother in Brothers(physical, ObjectType.XAgent) select new Controller(brother);
		}
		#endregion
	}
}
