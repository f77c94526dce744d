/*
 * Wraps a channel object using the shared casket instance. It maps the definition subtype to a
 * channel kind and reads or writes the section and server-name properties. To change the protocol,
 * it replaces the protocol-settings child with a new node built from a matching relation.
 */
using System;
using System.Linq;
using Grid;
using TalriVex.Model.Internal;

namespace TalriVex.Model
{
	public class ChannelController : ModelBase
	{
		#region Constructors

		public ChannelController(IObject channel)
			: base(channel, InstanceCasket.GetInstance())
		{
		}

		/// <summary>
		/// A negative section skips the write, so passing -1 leaves the stored NumberSection
		/// unchanged.
		/// </summary>
		public ChannelController(IObject channel, int numberSection)
			: base(channel, InstanceCasket.GetInstance())
		{
			if (numberSection >= 0)
				NumberSection = numberSection;
		}
		#endregion
		
		/// <summary>
		/// NumberSection shows -1 when the property is absent, and the name is empty when it is
		/// absent.
		/// </summary>
		public override string ToString()
		{
			return string.Format("[{0}] {1}: {2}", NumberSection, TypeChannel, NameChannelToServer);
		}

		/// <summary>
		/// Any subtype not listed here maps to UnknownOrAbsent.
		/// </summary>
		public EnTypeChannel Type()
		{
			switch (ObjectSafe.Definition.SubType.ID)
			{
				case ObjectSubtype.RadioWatch:
					return EnTypeChannel.RadioWatch;
				case ObjectSubtype.Channel:
					return EnTypeChannel.ChannelMain;
				case ObjectSubtype.SubbloksChannelController:
					return EnTypeChannel.Subbloks;
				case ObjectSubtype.ChannelForReserve:
					return EnTypeChannel.ChannelReserve;
			}
			return EnTypeChannel.UnknownOrAbsent;
		}

		#region Properties
		public EProtocolChannel TypeChannel
		{
			get
			{
				return SettingsProtocol.GetPropertyStaticValue(PropertyType.TypeChannel, EProtocolChannel.Unknown);
			}
			// Does nothing if the value is unchanged or if no relation's static TypeChannel
			// default equals the value as an int. Otherwise it removes the current settings child
			// and inserts a new node under the channel from that relation's definition.
			set
			{
				var settings = SettingsProtocol;
				var oldType = settings.GetPropertyStaticValue(PropertyType.TypeChannel, EProtocolChannel.Unknown);
				if (oldType == value) return;

				var newRel =
					ObjectSafe.FirstRelation(
						def => def.PropertiesStatic.Any(p => p.Type == PropertyType.TypeChannel && p.DefaultValue.Equals((int)value)));

				if (newRel != null)
				{
					ObjectSafe.RemoveChild(settings);
					InsertNewNode(ObjectSafe, newRel.Object);
				}
			}
		}

		public int NumberSection
		{
			get { return ObjectSafe.GetPropertyValue(PropertyType.NumberSection, -1); }
			set { ObjectSafe.SetPropertyValue(PropertyType.NumberSection, value); }
		}

		public string NameChannelToServer
		{
			get
			{
				return ObjectSafe.GetPropertyValue(PropertyType.NameChannelToServer, string.Empty);
			}
			// The same value is written to both the name and its print-name property.
			set
			{
				ObjectSafe.SetPropertyValue(PropertyType.NameChannelToServer, value);
				ObjectSafe.SetPropertyValue(PropertyType.NameChannelToServerPrint, value);
			}
		}

		/// <summary>
		/// Falls back to the channel itself when no child is tagged ProtocolSettings, so
		/// TypeChannel then reads the channel's own static property.
		/// </summary>
		public IObject SettingsProtocol
		{
			get
			{
				return ObjectSafe.FindChildByTag(TagID.ProtocolSettings) ?? ObjectSafe;
			}
		}
		#endregion
	}
}
