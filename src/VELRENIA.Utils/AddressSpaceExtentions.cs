/*
 * Ensures that the address space has one root object carrying the VELRENIA ID, and finds it again.
 * PrepareVELRENIA must run before VELRENIARoot can return anything other than null.
 */
using System.Linq;
using Grid;

namespace VELRENIA.Utils
{
    public static class AddressSpaceExtentions
    {
        public static void PrepareVELRENIA(this IAddressSpace addressSpace)
        {
            // When a root with this ID is already present, the method returns, so calling it again
            // adds no second object.
            if (addressSpace.Roots.Any(r => r.Definition.ID == Consts.VELRENIAAddressSpaceID)) { return; }
            addressSpace.AddObject(null, Consts.VELRENIAAddressSpaceID);
        }

        public static IObjectBase VELRENIARoot(this IAddressSpace addressSpace)
        {
            // Null until PrepareVELRENIA has added the root.
            return addressSpace.Roots.FirstOrDefault(r => r.Definition.ID == Consts.VELRENIAAddressSpaceID);
        }
    }
}
