using System.Collections.Generic;
using System.Linq;

namespace Grid.DataMiner.Utilities
{
    /// <summary>
    /// The mobile poll's view of the tree: a meter agent is an agent that stands for a device.
    /// </summary>
    public static class MinerObjectExtensions
    {
        public static bool IsMeterAgent(this IObjectBase obj)
        {
            return obj.IsAgent() && obj.DeviceForAgent() != null;
        }

        /// <summary>The object itself when it is a meter agent, else the meter agents below it.</summary>
        public static IEnumerable<IObjectBase> GetChildAgentFromTree(this IObjectBase obj)
        {
            return obj.IsMeterAgent() ? new[] { obj } : obj.Children().SelectMany(GetChildAgentFromTree);
        }
    }
}
