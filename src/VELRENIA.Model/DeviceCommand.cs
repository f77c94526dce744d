using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CompressionUtils;
using VELRENIA.Model.DLMS;
using Sandbox;
using Thread.Utils;
using Grid;
using VELRENIA.Model.Properties;

namespace VELRENIA.Model
{
    /// <summary>
    /// Thrown when a command is used in an invalid state, such as running with no request data.
    /// </summary>
    public class DeviceCommandException : ModelException
    {
        public DeviceCommandException(string message) : base(message) { }
    }

    public class DeviceCommandCompletedArgs : EventArgs
    {
        public DeviceCommand Command { get; private set; }

        public DeviceCommandCompletedArgs(DeviceCommand command)
        {
            Command = command;
        }
    }
    /// <summary>
    /// Base class for all device commands
    /// </summary>
    public abstract class DeviceCommand : IDisposable
    {
        /// <summary>
        /// Replies shorter than this are ignored.
        /// </summary>
        private const int MinimalResultLength = 5; // 4 bytes for Id + at least one byte for result

        /// <summary>
        /// Shared counter for GenerateId; ids are unique per process.
        /// </summary>
        private static int _id;

        private bool _disposed;
        private SandboxConnectionEx _sandboxConnection;

        /// <summary>
        /// Volatile because cancel and result handling can run on different threads.
        /// </summary>
        private volatile bool _isCanceled;

        /// <summary>
        /// Is raised when command completed
        /// </summary>
        public event EventHandler<DeviceCommandCompletedArgs> Completed;

        /// <summary>
        /// Is raised when command state changed
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// Is signafied when command is completed
        /// </summary>
        public readonly ManualResetEvent CompletedSignal = new ManualResetEvent(false);

        /// <summary>
        /// Subscribes to the agent's result and state properties; Dispose must be called to
        /// unsubscribe.
        /// </summary>
        public DeviceCommand(int id, SandboxConnectionEx sandboxConnection, Grid.IObjectBase agent, Grid.IObjectBase commandRootObject)
        {
            Id = id;
            Agent = agent;
            _sandboxConnection = sandboxConnection;
            RootObject = commandRootObject;
            Agent[PropertyType.CommandResult].Changed += OnCommandResult;
            Agent[PropertyType.CommandState].Changed += OnCommandStateChanged;
        }

        #region Methods

        /// <summary>
        /// The agent result is shared by every command on that agent, so each command checks the id
        /// prefix and ignores replies for other commands.
        /// </summary>
        private void OnCommandResult(object sender, PropertyBaseChangedEventArg e)
        {
            if (!e.ValueChanged) return;
            var compressedResult = e.NewValue as byte[];
            if (compressedResult == null ||
                compressedResult.Length < MinimalResultLength)
            {
                // wrong command result format
                return;
            }
            // The first 4 bytes are the id in little-endian order, e.g. bytes 0x05,0x01,0,0 give 5
            // + 1*256 = 261.
            if (compressedResult[0] + compressedResult[1] * 256 + compressedResult[2] * 256 * 256 + compressedResult[3] * 256 * 256 * 256 != Id) return; // Сheck DispatcherId
            // The rest is the deflated payload.
            Result = compressedResult.Skip(4).ToArray().Inflate();
            try
            {
                // A parse exception becomes a single error message, so completion is still raised.
                Errors = ProcessResult();
            }
            catch (Exception ex)
            {
                Errors = new[] { ex.Message };
            }
            RaiseCommandCompleted();
        }

        private void OnCommandStateChanged(object sender, PropertyBaseChangedEventArg e)
        {
            RaiseCommandStateChanged();
        }
        /// <summary>
        /// Process the command result
        /// </summary>
        /// <returns></returns>
        protected abstract IEnumerable<string> ProcessResult();

        /// <summary>
        /// Init command by command data
        /// </summary>
        /// <param name="command"></param>
        protected void Init(byte[] command)
        {
            Command = command;
        }

        protected void RaiseCommandCompleted()
        {
            // The event is raised before the signal, so handlers have run before waiters wake.
            new DeviceCommandCompletedArgs(this).Raise(this, ref Completed);

            CompletedSignal.Set();
        }

        protected void RaiseCommandStateChanged()
        {
            new EventArgs().Raise(this, ref StateChanged);
        }

        #endregion

        #region Static members

        public static int GenerateId()
        {
            return Interlocked.Increment(ref _id);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Is command canceled
        /// </summary>
        public bool IsCanceled
        {
            get
            {
                return _isCanceled;
            }
            protected set
            {
                _isCanceled = value;
            }
        }

        /// <summary>
        /// Returns true if the result for this command was received
        /// </summary>
        public virtual bool IsCompleted
        {
            get
            {
                // Reset sets an empty Result, which counts as not completed.
                return IsCanceled || Result != null && Result.Length != 0;
            }
        }

        /// <summary>
        /// Command request data
        /// </summary>
        public virtual byte[] Command
        {
            get;
            protected set;
        }

        /// <summary>
        /// The object, which received command
        /// </summary>
        public IObjectBase RootObject
        {
            get;
            private set;
        }

        /// <summary>
        /// Agent object for transfer and storage command data.
        /// </summary>
        public IObjectBase Agent
        {
            get;
            private set;
        }

        /// <summary>
        /// Errors that occurred while processing command result
        /// </summary>
        public virtual IEnumerable<string> Errors
        {
            get;
            protected set;
        }

        /// <summary>
        /// Id
        /// </summary>
        public virtual int Id
        {
            get;
            private set;
        }

        // <summary>
        // Percent of command progress written in current Device Command
        // </summary>

        public virtual double Progress
        {
            get
            {
                return  Agent.Get<double>(PropertyType.CommandProgress, 0);
            }
        }

        /// <summary>
        /// ICommand result for command
        /// </summary>
        public byte[] Result
        {
            get;
            private set;
        }
        #endregion

        public void Reset()
        {
            Result = new byte[0];
        }

        /// <summary>
        /// Cancels command execution
        /// </summary>
        /// <returns>
        /// True when command was succesfully canceled
        /// </returns>
        public virtual bool Cancel()
        {
            if(IsCanceled)
            {
                return IsCanceled;
            }

            // A command that already has a result is not canceled, and false is returned.
            if(Result != null && Result.Length != 0)
            {
                return IsCanceled;
            }

            IsCanceled = true;

            // Writing the id to the cancel-command property is what tells the agent to cancel.
            Agent.Set(PropertyType.CancelCommand, Id, quality : Quality.Historical);
            return IsCanceled;
        }

        /// <summary>
        /// Dispose resources
        /// </summary>
        public virtual void Dispose()
        {
            // Runs only once; the finalizer is suppressed even though this class defines none.
            if (_disposed) return;
            Agent[PropertyType.CommandResult].Changed -= OnCommandResult;
            Agent[PropertyType.CommandState].Changed -= OnCommandStateChanged;
            GC.SuppressFinalize(this);
            _disposed = true;
        }

        /// <summary>
        /// Run device command
        /// </summary>
        public virtual void Run()
        {
            if (Command == null)
            {
                throw new DeviceCommandException(Resources.DeviceCommandIsNotSet);
            }

            // Writing the request data to the agent is what starts execution.
            Agent.Set(PropertyType.Command, Command, quality : Quality.Historical);
        }

        /// <summary>
        /// Get command state
        /// </summary>
        public virtual string State
        {
            get 
            { 
                return Agent.Get(PropertyType.CommandState, String.Empty);
            }
            // The setter is empty; only overrides store state.
            protected set
            {

            }
        }

        #region DLMSProperties

        public abstract CommandSerializer.CommandType CommandType { get; }
        #endregion
    }
}
