using System;

namespace Grid.Commands
{
    /// <summary>
    /// Kind of a command result from the sandbox: a state report, or otherwise the id of the
    /// result's object type in the dictionary.
    /// </summary>
    public enum ResultType
    {
        CommandState = 0
    }

    /// <summary>
    /// A command manager finished a command (ICommandManager.CommandCompleted).
    /// </summary>
    public class CommandCompletedEventArgs : EventArgs
    {
        public CommandCompletedEventArgs(IObjectCommand command)
        {
            Command = command;
        }

        public IObjectCommand Command { get; }
    }

    public class ObjectCommandStateChangedEventArgs : EventArgs
    {
        public ObjectCommandStateChangedEventArgs(IObjectCommand command)
        {
            Command = command;
        }

        public IObjectCommand Command { get; }
    }

    public class ObjectCommandCompleteEventArgs : EventArgs
    {
        public ObjectCommandCompleteEventArgs(IObjectCommand command)
        {
            Command = command;
        }

        public IObjectCommand Command { get; }
    }
}
