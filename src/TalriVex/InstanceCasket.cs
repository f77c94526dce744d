/*
 * Holds one shared Casket, created with the class and returned by every GetInstance call.
 */
using TalriVex.Model;

namespace TalriVex
{
    public static class InstanceCasket
    {
        private static Casket FCasket = new global::TalriVex.Model.Casket();

        internal static Casket GetInstance()
        {
            return FCasket;
        }
    }
}
