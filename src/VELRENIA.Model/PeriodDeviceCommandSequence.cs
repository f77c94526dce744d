/*
 * Repeats a list of device commands in an endless round, with a pause after each round. The child
 * list is used as a rotating queue: when the front child completes, it is reset, moved to the
 * back, and the new front child is run. The pause command added at the end therefore comes up
 * after all the others. The sequence sends a ReadConfigMessage after each child, reports a cycling
 * progress figure, and completes only when canceled.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using VELRENIA.Model.DLMS;
using Sandbox;
using Grid;
using VELRENIA.Model.Messages;

namespace VELRENIA.Model
{
    public class PeriodDeviceCommandSequence : DeviceCommandSequence
    {
        private IMessenger _messengerInstance;
        private readonly int _periodTimeRead;
        private int progres = 1;

        #region Constructors

        /// <summary>
        /// Constructor for running device command sequence 
        /// </summary>
        /// <param name="sandboxConnection"></param>
        /// <param name="agent"></param>
        /// <param name="commands"></param>
        /// <param name="periodTimeRead"></param>
        /// <param name="commandRootObject"></param>
        /// <param name="properties"></param>
        /// <param name="messengerInstance"></param>
        public PeriodDeviceCommandSequence(SandboxConnectionEx sandboxConnection, IObjectBase agent, IEnumerable<DeviceCommand> commands, int periodTimeRead, IObjectBase commandRootObject, IEnumerable<IPropertyBase> properties, IMessenger messengerInstance)
            : base(sandboxConnection, agent, commands)
        {
            // The base constructor already filled the list and hooked Completed on each child. The
            // list is rebuilt here, and the pause is appended and hooked separately.
            _commands.Clear();
            _commands.AddRange(commands);
            _messengerInstance = messengerInstance;
            _periodTimeRead = periodTimeRead;
            _commands.Add(new PauseSequenceCommand(sandboxConnection, agent, periodTimeRead));
            Commands.Last().Completed += command_Completed;
        }
        #endregion

        #region Methods

        protected override  void command_Completed(object sender, DeviceCommandCompletedArgs e)
        {
            lock(_sync)
            {
                _messengerInstance.Send<ReadConfigMessage>(ReadConfigMessage.After);
                if (CurrentCommand != null)
                {
                    CurrentCommand.StateChanged -= command_StateChanged;
                }
                // There is no last child here, so unless canceled the round continues. Reset
                // clears the finished child's Result so it counts as not completed when it comes
                // round again.
                if (!IsCanceled)
                {
                    CurrentCommand.Reset();
                    _commands.Add(CurrentCommand);
                    _commands.RemoveAt(0);
                    this.CurrentCommand = _commands.First();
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
        #endregion
        public override double Progress
        {
            get
            {
                lock (_sync)
                {
                    if (CurrentCommand == null)
                    {
                        return 1;
                    }
                    // Example: starting at 1 it returns 6, 11 and so on up to 96, then wraps to 0
                    // and afterwards cycles 0, 5 and so on up to 100.
                    if (progres > 95) progres = -5;
                    return progres+=5;
                }
            }
        }

        public override bool IsCompleted
        {
            get
            {
                lock (_sync)
                {
                    // Only cancellation ends a periodic sequence.
                    if (IsCanceled) return true;
                    return false;
                }
            }
        }

        public override CommandSerializer.CommandType CommandType
        {
            get
            {
                return CommandSerializer.CommandType.PERIODIC_SEQUENCE; 
            }
        }
    }
}
