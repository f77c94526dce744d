using System;
using Thread.Utils;

namespace Grid.Commands
{
    /// <summary>
    /// Makes the commands a command manager runs for an object of the model.
    /// </summary>
    public static class ObjectCommandFactory
    {
        /// <summary>
        /// A new command of the type for the object, queued. Its data is an object of the
        /// dictionary's command type (the type's id), with its default properties; the command's id
        /// is also the data's id and handle, which the sandbox knows the command by.
        /// </summary>
        public static IObjectCommand Create(IAddressSpace addressSpace, IObjectBase obj, CommandType type)
        {
            IObjectDefinition definition = addressSpace.Dictionary.GetObjectByID((int)type);
            if (definition == null)
                throw new ArgumentException(string.Format("В словаре нет команды {0}", type), nameof(type));
            int id = ObjectIdGenerator.GetId();
            var data = new Object(new SlimSyncFactory(), id, id, definition, Source.Base);
            var properties = new PropertyFactory();
            foreach (IPropertyDefinition property in definition.Properties)
                data.AddProperty(properties.CreateInstance(property, Source.Base));
            return new ObjectCommand(id, obj, data, type);
        }
    }

    /// <summary>
    /// A command for an object: its state changes through IObjectCommandInternals, which the
    /// command manager calls.
    /// </summary>
    public class ObjectCommand : IObjectCommand, IObjectCommandInternals
    {
        public ObjectCommand(int id, IObjectBase obj, IObjectBase commandData, CommandType type)
        {
            Id = id;
            Object = obj;
            CommandData = commandData;
            Type = type;
            Result = CommandResult.Queued;
        }

        public int Id { get; private set; }
        public IObjectBase Object { get; }
        public IObjectBase CommandData { get; }
        public CommandResult Result { get; private set; }
        public IObjectBase ResultData { get; set; }
        public string State { get; private set; }
        public CommandType Type { get; }
        public int Period { get; private set; }
        public double Progress { get; private set; }

        public event EventHandler<ObjectCommandStateChangedEventArgs> StateChanged;
        public event EventHandler<ObjectCommandCompleteEventArgs> Completed;

        public void SetId(int id)
        {
            Id = id;
        }

        public void SetResult(CommandResult result)
        {
            Result = result;
            new ObjectCommandStateChangedEventArgs(this).Raise(this, ref StateChanged);
        }

        public void SetState(string state)
        {
            State = state;
            new ObjectCommandStateChangedEventArgs(this).Raise(this, ref StateChanged);
        }

        public void SetPeriod(int period)
        {
            Period = period;
        }

        public void SetProgress(double progress)
        {
            Progress = progress;
            new ObjectCommandStateChangedEventArgs(this).Raise(this, ref StateChanged);
        }

        public void SetState(CommandResult result, string state, double progress)
        {
            Result = result;
            State = state;
            Progress = progress;
            new ObjectCommandStateChangedEventArgs(this).Raise(this, ref StateChanged);
        }

        public void Complete()
        {
            new ObjectCommandCompleteEventArgs(this).Raise(this, ref Completed);
        }
    }
}
