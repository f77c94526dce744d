/*
 * Immutable records holding a channel's numeric type, interval type and value interpretation, with
 * a subclass that adds the owning object's id.
 */
namespace AddressSpaceStorage.DAL
{
	public class ChannelInfoBase
	{
		public readonly int Type;
		public readonly int IntervalType;
		public readonly int ValueInterpretation;

		public ChannelInfoBase(int type, int intervalType, int valueInterpretation)
		{
			Type = type;
			IntervalType = intervalType;
			ValueInterpretation = valueInterpretation;
		}
	}

	public class ChannelInfo : ChannelInfoBase
	{
		public readonly int IdObject;

		/// <summary>
		/// Leaves all four fields at zero.
		/// </summary>
		public ChannelInfo() : base(0, 0, 0)
		{
		}

		public ChannelInfo(int idObject, int type, int intervalType, int valueInterpretation)
			: base(type, intervalType, valueInterpretation)
		{
			IdObject = idObject;
		}
	}
}
