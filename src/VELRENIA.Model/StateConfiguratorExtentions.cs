/*
 * Extension helpers for a state configurator and an address space. The selection helpers map each
 * chosen object to its physical-tree counterpart (a device's agent) and set or clear Selected
 * flags. The lookup helpers build maps from each selected level-1 object to its level-2 or level-3
 * counterpart and read or write aggregated properties by DLMS code. The clone helpers copy a
 * channel, and optionally its devices, under a server, copying allowed property values down
 * matching child trees.
 */
using VELRENIA.Model.RelayConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using VELRENIA.Model.DLMS;
using Grid;
using VELRENIA.Model.Schedule;

namespace VELRENIA.Model
{
	public static class StateConfiguratorExtentions
	{
		/// <summary>
		/// Always clears the previous selection first. A null list leaves nothing selected, and
		/// objects without a selectable counterpart are skipped.
		/// </summary>
		public static void SetSelection(this IStateConfigurator configurator, IEnumerable<IObjectBase> objects)
		{
			configurator.CleanSelection();

			if (objects == null)
				return;

			foreach (var selectableObject in objects.Select(o => o.PhysicalTreeObject()).Where(o => o != null))
				selectableObject.Selected = true;
		}

		/// <summary>
		/// A null object yields no counterpart, so the call only clears the selection.
		/// </summary>
		public static void SetSelection(this IStateConfigurator configurator, IObjectBase @object)
		{
			configurator.CleanSelection();

			var selectableObject = @object.PhysicalTreeObject();
			if (selectableObject != null)
				selectableObject.Selected = true;
		}

		public static void CleanSelection(this IStateConfigurator configurator)
		{
			// The loop walks a list copy rather than the live selection whose flags it clears.
			// Both the object and its physical-tree counterpart are deselected.
			foreach (var level1Object in configurator.SelectedLevel1Objects.OfType<ISelectableObject>().ToList())
			{
				level1Object.Selected = false;

				var selectableObject = level1Object.PhysicalTreeObject();
				if (selectableObject != null)
					selectableObject.Selected = false;
			}
		}

		public static ISelectableObject PhysicalTreeObject(this IObjectBase source)
		{
			if (source == null)
				return null;

			// A device that is not a template stands for its agent; any other object stands for
			// itself. Either way the result is null when it is not an ISelectableObject.
			return source.IsDevice() && !source.IsTemplate() ?
				source.AgentForDevice() as ISelectableObject :
				source as ISelectableObject;
		}

		public static IEnumerable<IObjectBase> SelectedAgents(this IStateConfigurator configurator)
		{
			// A lazy query: each enumeration re-reads the selection, and objects without an agent
			// are left out.
			return from o in configurator.SelectedLevel1Objects
				   let agent = o.AgentForDevice()
				   where agent != null
				   select agent;
        }

        public static Dictionary<IObjectBase, IObjectBase> SelectedLevel2Objects(this IStateConfigurator configurator)
        {
            var level2Objectsmap = new Dictionary<IObjectBase, IObjectBase>();

            foreach (var level1SelectedObject in configurator.SelectedLevel1Objects)
            {
                var level2Object = level1SelectedObject.FindChildByTag(configurator.SelectedLevel2Tag, 1);
                if (level2Object != null)
                    level2Objectsmap.Add(level1SelectedObject, level2Object);
            }

            return level2Objectsmap;
        }

        public static Dictionary<IObjectBase, IObjectBase> SelectedLevel3Objects(this IStateConfigurator configurator)
        {
            var level3Objectsmap = new Dictionary<IObjectBase, IObjectBase>();

            // With no level-3 object selected the result is an empty map, not null. Otherwise the
            // type ID of the chosen level-3 object is matched under every selected level-2 object.
            if (configurator.SelectedLevel3Object == null)
                return level3Objectsmap;

            var level3Def = configurator.SelectedLevel3Object.Definition.ID;

            foreach (var level1SelectedObject in configurator.SelectedLevel1Objects)
            {
                var level2Object = level1SelectedObject.FindChildByTag(configurator.SelectedLevel2Tag, 1);
                if (level2Object == null)
                    continue;

                var level3Object = level2Object.FindChild(n => n.IsType(level3Def));
                if (level3Object != null)
                    level3Objectsmap.Add(level1SelectedObject, level3Object);
            }

            return level3Objectsmap;
        }

        /// <summary>
        /// Returns a definition only when the selection is non-empty and every object has the same
        /// type as the first one; a mixed selection gives null.
        /// </summary>
        public static IObjectDefinition Level1Definition(this IStateConfigurator configurator)
        {
            if (!configurator.SelectedLevel1Objects.Any())
                return null;

            var anyDef = configurator.SelectedLevel1Objects.First().Definition;

            if (!configurator.SelectedLevel1Objects.All(o => o.IsType(anyDef.ID)))
                return null;

            return anyDef;
        }

        public static void RenewAggregateProperties(this IStateConfigurator configurator)
        {
            configurator.Aggregator.SourceObjects = configurator.SelectedLevel1Objects;
        }

        /// <summary>
        /// Groups selected devices by their logical channel, keeping channels that are selected
        /// directly even when none of their devices are. For example, selecting channel C, device
        /// D1 on C and device D2 on E gives C: [D1], E: [D2]. The values are List instances, which
        /// the cast on update relies on.
        /// </summary>
        public static Dictionary<IObjectBase, IEnumerable<IObjectBase>> SelectedLevel1ChannelsInfo(
            IEnumerable<IObjectBase> configuratorSelection)
        {
            var channelDevicesMap = new Dictionary<IObjectBase, IEnumerable<IObjectBase>>();

            foreach (var iObjectBase in configuratorSelection)
            {
                if (iObjectBase.IsLogicalChannel() && !channelDevicesMap.ContainsKey(iObjectBase))
                    channelDevicesMap.Add(iObjectBase, new List<IObjectBase>());

                if (!iObjectBase.IsDevice())
                    continue;

                var channel = iObjectBase.AgentForDevice().GetLogicalChannel();
                IEnumerable<IObjectBase> devices;
                
                if (channelDevicesMap.TryGetValue(channel, out devices))
                {
                    ((List<IObjectBase>)devices).Add(iObjectBase);
                }
                else
                {
                    channelDevicesMap[channel] = new List<IObjectBase> { iObjectBase };
                }
            }

            return channelDevicesMap;
        }

        /// <summary>
        /// Clears Subscribed on the source channel before cloning. When withDevices is set, each
        /// agent linked to the channel is cloned as a device under the copy. LogicalChannelType is
        /// copied last, with 0 when the source has none.
        /// </summary>
        public static IObjectBase AddChannelClone(this IAddressSpace addressSpace, IObjectBase server,
            IObjectBase channel, bool withDevices)
        {
            channel.Set((int)PropType.Subscribed, false);

            var channelClone = addressSpace.AddObjectClone(server, channel);

            if (withDevices)
            {
                foreach (var agent in from l in channel.Links
                                       let o = l.To
                                       where o.Definition.IsAgent()
                                       select o)
                    addressSpace.AddDeviceClone(channelClone, agent.DeviceForAgent());
            }

            channelClone.Set((int)PropType.LogicalChannelType, channel.Get<int>((int)PropType.LogicalChannelType, 0));

            return channelClone;
        }

        public static IObjectBase AddDeviceClone(this IAddressSpace addressSpace, IObjectBase channel,
            IObjectBase device)
        {
            // The clone uses the device's definition but takes its values from the device's agent.
            // CopyPropsRecursive copies nothing unless their definition IDs match.
            var deviceClone = addressSpace.AddObject(channel, device.Definition);
            var agentFromDevise = device.AgentForDevice();

            agentFromDevise.CopyPropsRecursive(deviceClone);

            // Every owner of the agent also becomes an owner of the clone, and the caller receives
            // the clone's device side.
            foreach (var parent in agentFromDevise.Parents(Relation.OwnerLink))
                addressSpace.AddLink(parent, deviceClone, Relation.OwnerLink);

            return deviceClone.DeviceForAgent();
        }

        /// <summary>
        /// Copies only properties whose definition allows copying, with value, timestamp and
        /// quality. It then recurses into each linked child, paired with the target's child of the
        /// same type. A null or mismatched target ends that branch silently.
        /// </summary>
        public static void CopyPropsRecursive(this IObjectBase fromObject, IObjectBase toObject)
        {
            if (fromObject == null || toObject == null) return;

            if (fromObject.Definition.ID != toObject.Definition.ID) return;

            foreach (var fromValue in fromObject.Properties.Where(p => p.Definition.AllowSetAndCopyPropertyValue()))
                toObject.Set(fromValue.Definition.Type, fromValue.Value, fromValue.Timestamp, fromValue.Quality);

            var children = from l in fromObject.Links
                    let o = l.To
                    select o;
            foreach (var child in children)
                child.CopyPropsRecursive(toObject.ChildOfType(child.Definition.ID));
        }

        public static bool IsTemplateMode(this IStateConfigurator configurator)
        {
            return configurator.IsTemplateEditor || configurator.SelectedLevel1Objects.Any(o => o.IsTemplate());
        }

        public static void WriteToAggregatedProperty(this IStateConfigurator state, string dlmsCode, object value)
        {
            // A code with no aggregated property is ignored without error.
            var property = state.Aggregator.PropertyWithDLMSCode(dlmsCode);
            
            if (property != null)
                property.Value = value;
        }

        public static AggregatedProperty GetAggregatedProperty(this IStateConfigurator state, string dlmsCode)
        {
            return state.Aggregator.PropertyWithDLMSCode(dlmsCode);
        }

        public static object GetPropertyValue(this IStateConfigurator state, string dlmsCode)
        {
            var property = state.Aggregator.PropertyWithDLMSCode(dlmsCode);

            return property != null ? property.Value : null;
        }

        public static void CloseSandboxConnection(this IStateConfigurator state)
        {
            // Only selected objects whose definition is a device get Subscribed cleared.
            foreach (var device in state.SelectedLevel1Objects.Where(
                @object => @object.Definition.IsDevice()))
                device.Set((int)PropType.Subscribed, false);
        }

        public static IObjectBase ConfigRootObject(this IStateConfigurator state)
        {
            // The most specific selection wins: level 3, then level 2, then the first level-1
            // object, or null when nothing is selected.
            return state.SelectedLevel3Object ?? state.SelectedLevel2Object ?? state.SelectedLevel1Objects.FirstOrDefault();
        }

        public static Dictionary<IObjectBase, IObjectBase> ConfigRootObjects(this IStateConfigurator state)
        {
            // Level-3 maps are used whenever a level-3 tag other than EmptyLevel3Tag is chosen;
            // otherwise level-2 maps are used.
            return state.SelectedLevel3Tag != StateConfigurator.EmptyLevel3Tag ? state.SelectedLevel3Objects() : state.SelectedLevel2Objects();            
        }
    }
}
