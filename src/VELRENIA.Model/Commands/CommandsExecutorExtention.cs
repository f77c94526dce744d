/*
 * Wraps a title and a delegate that builds device commands from a connection into a
 * DelegetdPreparator, then hands it to the executor.
 */
using System;
using System.Collections.Generic;
using Sandbox;

namespace VELRENIA.Model.Commands
{
    public static class CommandsExecutorExtention
    {
        public static void ExecuteCommands(this IDeviceCommandsExecutor executor, string title, Func<SandboxConnectionEx, IEnumerable<DeviceCommand>> getCommandsFunc)
        {
            executor.ExecuteCommands(new DelegetdPreparator(title, getCommandsFunc));
        }
    }
}
