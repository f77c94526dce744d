using System.ComponentModel;

namespace VELRENIA.RCD.Model.NetworkAddressConvertion
{
	/// <summary>
	/// Order sets the numeric values: Since2013 = 0, Since2018 = 1, None = 2. Reordering the
	/// members changes these values.
	/// </summary>
	public enum AlgorithmVersion
	{
		/// <summary>
		/// для устройств, выпущенных до 2018 года
		/// </summary>
		[Description("до 2018 года")]
		Since2013,
		/// <summary>
		/// для устройств, выпущенных после 2018 года
		/// </summary>
		[Description("после 2018 года")]
		Since2018,
		/// <summary>
		/// нет, для реализации стратегии заглушки при разборе полученного кадра (для сервиса)
		/// </summary>
		None

	}
}
