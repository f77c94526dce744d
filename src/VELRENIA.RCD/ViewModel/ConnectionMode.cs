/*
 * Ways to reach a display: the optical port or the МБ-02 radio link.
 */
using System.ComponentModel;

namespace VELRENIA.RCD.ViewModel
{
	public enum ConnectionMode
	{
		[Description("Оптопорт")]
		Optoport,

		[Description("МБ-02")]
		UsbRF
	}
}
