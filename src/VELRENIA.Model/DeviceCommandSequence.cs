/*
 * Runs a list of device commands one after another through the same agent and reports them as one
 * command. The sequence presents the running child's packet, id, state and command type as its
 * own. When a child raises Completed, it moves to the next child, re-initialises with that child's
 * packet and runs it. After the last child, or on cancel, it clears the current child and raises
 * its own Completed. A shared lock guards the current child and index, which the completion
 * handler, Cancel and the read-only properties all touch.
 */
using System.Collections.Generic;
using System.Linq;
using VELRENIA.Model.DLMS;
using Sandbox;
using Grid;

namespace VELRENIA.Model
{
    public class DeviceCommandSequence : DeviceCommand
    {

        /// <summary>
        /// Protected so derived sequences can reorder the list; the handlers index into it by
        /// CurrentCommandIndex.
        /// </summary>
        protected readonly List<DeviceCommand> _commands = new List<DeviceCommand>(); 
        protected object _sync = new object();
        private string _state;

        #region Constructors

        /// <summary>
        /// Constructor for running device command sequence 
        /// </summary>
        /// <param name="sandboxConnection"></param>
        /// <param name="agent"></param>
        /// <param name="commands"></param>
        public DeviceCommandSequence(SandboxConnectionEx sandboxConnection, IObjectBase agent, IEnumerable<DeviceCommand> commands)
            : base(GenerateId(), sandboxConnection, agent, agent)
        {
            _commands.AddRange(commands);
            // This is the sequence's own Reset, which hides the base one and clears the current
            // child and index rather than Result, so a sequence without a usable first child stays
            // idle.
            Reset();

            foreach (var command in Commands)
            {
                command.Completed += command_Completed;
            }

            var firstCommand = _commands.FirstOrDefault();

            // The first child is only taken when it already has a packet. Its packet becomes the
            // sequence's Command, so the base Run sends the first request.
            if(firstCommand != null && firstCommand.Command != null)
            {
                Init(firstCommand.Command);
                CurrentCommandIndex = 0;
                CurrentCommand = firstCommand;
                CurrentCommand.StateChanged += command_StateChanged;
            }
        }

        #endregion

        #region Methods

        protected virtual void command_Completed(object sender, DeviceCommandCompletedArgs e)
        {
            lock(_sync)
            {
				if(CurrentCommand != null)
				{
                    CurrentCommand.StateChanged -= command_StateChanged;
				}
				// Example: with 3 children and index 2, the test 3 < 3 fails, so the sequence
				// stops and completes; a cancel also stops it before the next child starts.
				if (!IsCanceled && CurrentCommandIndex + 1 < Commands.Count())
				{
					CurrentCommandIndex++;
					CurrentCommand = _commands[CurrentCommandIndex];
                    // A command appended after the constructor is hooked here, once.
                    CurrentCommand.Completed -= command_Completed;
                    CurrentCommand.Completed += command_Completed;
                    CurrentCommand.StateChanged += command_StateChanged;
					Init(CurrentCommand.Command);
					CurrentCommand.Run();
					return;
				}
				else
				{
                    Reset();
				}
			}
            RaiseCommandCompleted();
        }

        public override bool Cancel()
        {
            lock(_sync)
            {
                // Marked canceled before asking the child, so a completion handled after the lock
                // is released won't start the next child. The final value is whatever the child's
                // Cancel returns.
                IsCanceled = true;

                if ( CurrentCommand != null )
                {
                    IsCanceled = CurrentCommand.Cancel();
                }
            }
            return IsCanceled;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Base Dispose detaches the sequence from the agent; each child then detaches its own
            // handlers.
            foreach(var command in Commands)
            {
                command.Dispose();
            }
        }

        protected void command_StateChanged(object sender, System.EventArgs e)
        {
            if(CurrentCommand != null)
            {
                // Mirrors the running child's state; the setter below raises StateChanged for the
                // sequence.
                State = CurrentCommand.State;
            }
        }

        public override string State 
        { 
            get 
            { 
                return _state; 
            } 
            protected set 
            { 
                _state = value;
                RaiseCommandStateChanged();
            }
        }

        protected void Reset()
        {
            CurrentCommand = null;
            CurrentCommandIndex = -1;
        }

        protected override IEnumerable<string> ProcessResult()
        {
            return new string[] { };
        }
        #endregion

        #region Properties

        public IEnumerable<DeviceCommand> Commands { get { return _commands; } }

        public override CommandSerializer.CommandType CommandType
        {
            get
            {
                // SEQUENCE is reported only while no child is running.
                return CurrentCommand != null ? CurrentCommand.CommandType : CommandSerializer.CommandType.SEQUENCE;
            }
        }

        /// <summary>
        /// Current running command
        /// 
        /// null if nothing is running
        /// </summary>
        public DeviceCommand CurrentCommand { get; protected set; }

        /// <summary>
        /// Current command index
        /// -1 if nothing is running
        /// </summary>
        public int CurrentCommandIndex { get; protected set; }

        /// <summary>
        /// Get device replies
        /// </summary>
        public override IEnumerable<string> Errors
        {
            get 
            {
                // Collects errors from all children, skipping those that have none yet.
                return Commands.Where(command => command.Errors != null).SelectMany(command => command.Errors).ToList();
            }
        }

        /// <summary>
        /// Id
        /// 
        /// Same as DispatcherId of current running command
        /// </summary>
        public override int Id
        {
            get
            {
                lock(_sync)
                {
                    // Falls back to the sequence's own generated id when idle; the base result
                    // handler compares incoming replies with this virtual Id.
                    return CurrentCommand != null ? CurrentCommand.Id : base.Id;
                }
            }
        }

        /// <summary>
        /// Returns true if the result for this command was received
        /// </summary>
        public override bool IsCompleted
        {
            get
            {
                lock(_sync)
                {
                    // Every child must report completion; an empty list counts as completed
                    // because All is true on no items.
                    return IsCanceled || Commands.All(c => c.IsCompleted);
                }
            }
        }

        /// <summary>
        /// Command progress
        /// </summary>
        public override double Progress
        {
            get
            {
                lock(_sync)
                {
                    if ( CurrentCommand == null )
                    {
                        // 1 is returned whenever no child is running.
                        return 1;
                    }

                    var progress = base.Progress;

                    // Each finished child counts 100, plus the agent's progress for the running
                    // one, averaged over the count. Example: index 1 of 4 children at 50 gives
                    // (100 + 50) / 4 = 37.5.
                    return ((CurrentCommandIndex * 100 + progress) / Commands.Count());
                }
            }
        }
        #endregion
    }
}
