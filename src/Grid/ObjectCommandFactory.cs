using System;
using System.Linq;
using Grid.Measures;
using Thread.Utils;

namespace Grid.Commands
{
    /// <summary>
    /// The kind of data a QueryByInterval command asks for (its ResultCode argument).
    /// </summary>
    public enum QueryByIntervalType
    {
        Instant,
        HalfHour,
        Hour,
        Day,
        Month
    }

    /// <summary>
    /// Makes the commands pushed to the objects. A command type is a dictionary object type (its id
    /// is the command code): its properties are the command's arguments, and the type it relates to
    /// is the type of its result. The command's id is also the id and the handle of its data, since
    /// the sandbox host pushes a command by the handle, cancels it by the id, and its results come
    /// back under that number.
    /// </summary>
    public static class ObjectCommandFactory
    {
        public static IObjectCommand Create(IAddressSpace space, IObjectBase obj, CommandType type)
        {
            var definition = space.Dictionary.GetObjectByID((int)type);
            if (definition == null)
                throw new ArgumentException(string.Format("В словаре нет типа команды {0} ({1})", type, (int)type), nameof(type));

            int id = ObjectIdGenerator.GetId();
            var resultDefinition = definition.Relations.Select(r => r.Object).FirstOrDefault();
            return new ObjectCommand(id, obj, type, NewData(id, definition),
                resultDefinition == null ? null : NewData(ObjectIdGenerator.GetId(), resultDefinition));
        }

        public static QueryByIntervalType ToQueryByIntervalType(IntervalType interval)
        {
            switch (interval)
            {
                case IntervalType.Heh30Min:
                case IntervalType.HalfHourV1:
                    return QueryByIntervalType.HalfHour;
                case IntervalType.HourV1:
                    return QueryByIntervalType.Hour;
                case IntervalType.NightV1:
                case IntervalType.Day:
                case IntervalType.T_1DAY:
                    return QueryByIntervalType.Day;
                case IntervalType.Month:
                case IntervalType.CurrentMonth:
                case IntervalType.T_1MON:
                    return QueryByIntervalType.Month;
                default:
                    return QueryByIntervalType.Instant;
            }
        }

        private static IObjectBase NewData(int id, IObjectDefinition definition)
        {
            var data = new Object(new SlimSyncFactory(), id, id, definition, Source.Base);
            var properties = new PropertyFactory();
            foreach (var propertyDefinition in definition.Properties)
                data.AddProperty(properties.CreateInstance(propertyDefinition, Source.Base));
            return data;
        }
    }

    /// <summary>
    /// A command to an object: it starts queued, and its owner (the command manager) moves it on
    /// through IObjectCommandInternals. Every change raises StateChanged; Complete raises Completed.
    /// </summary>
    public class ObjectCommand : IObjectCommand, IObjectCommandInternals
    {
        public ObjectCommand(int id, IObjectBase obj, CommandType type, IObjectBase commandData, IObjectBase resultData)
        {
            Id = id;
            Object = obj;
            Type = type;
            CommandData = commandData;
            ResultData = resultData;
        }

        public int Id { get; private set; }
        public IObjectBase Object { get; }
        public IObjectBase CommandData { get; }
        public CommandResult Result { get; private set; } = CommandResult.Queued;
        public IObjectBase ResultData { get; }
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
            OnStateChanged();
        }

        public void SetState(string state)
        {
            State = state;
            OnStateChanged();
        }

        public void SetPeriod(int period)
        {
            Period = period;
        }

        public void SetProgress(double progress)
        {
            Progress = progress;
            OnStateChanged();
        }

        public void SetState(CommandResult result, string state, double progress)
        {
            Result = result;
            State = state;
            Progress = progress;
            OnStateChanged();
        }

        public void Complete()
        {
            new ObjectCommandCompleteEventArgs(this).Raise(this, ref Completed);
        }

        private void OnStateChanged()
        {
            new ObjectCommandStateChangedEventArgs(this).Raise(this, ref StateChanged);
        }
    }
}
