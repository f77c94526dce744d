/*
 * Contract for running the commands that a given preparator supplies.
 */
namespace VELRENIA.Model.Commands
{
    public interface IDeviceCommandsExecutor
    {
        void ExecuteCommands(ICommandsPreparatorModel preparator);
    }
}
