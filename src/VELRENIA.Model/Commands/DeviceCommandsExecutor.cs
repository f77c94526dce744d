/*
 * Holds one process-wide command executor: Init stores it in a static field, a later Init replaces
 * it, and Instance returns null until Init runs.
 */
using Grid;
using Sandbox;

namespace VELRENIA.Model.Commands
{
    public static class DeviceCommandsExecutor
    {
        private static IDeviceCommandsExecutor _executor;

        /// <summary>
        /// Объект, выполняющий команды
        /// </summary>
        public static IDeviceCommandsExecutor Instance { get { return _executor; } }

        public static void Init(IDeviceCommandsExecutor executor)
        {
            _executor = executor;
        }
   }
}
