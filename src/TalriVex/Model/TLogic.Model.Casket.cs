/*
 * Holds the address space, error object and server name shared by wrappers.
 */
using Grid;

namespace TalriVex.Model
{
	public class Casket
	{
		internal IAddressSpaceCommon addressSpace;
		internal global::TalriVex.Internal.General errors;
		internal string serverName;
	}
}
