/*
 * Contract for a titled source that yields device commands for a sandbox connection.
 */
using System.Collections.Generic;
using Sandbox;

namespace VELRENIA.Model.Commands
{
    public interface ICommandsPreparatorModel
    {
        IEnumerable<DeviceCommand> GetCommands(SandboxConnectionEx sandboxConnection);

        string Title { get; }
    }
}
