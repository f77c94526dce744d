/*
 * A command that never talks to the device. Run starts a one-shot timer, and its expiry raises
 * Completed, which lets a sequence wait between steps.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using VELRENIA.Model.DLMS;
using Sandbox;

namespace VELRENIA.Model
{
    public sealed class PauseSequenceCommand : DeviceCommand
    {
        private Timer aTimer;
        private static int _periodTimeRead;

        protected override IEnumerable<string> ProcessResult()
        {
            return new string[] { };
        }

        public PauseSequenceCommand(SandboxConnectionEx sandboxConnection, Grid.IObjectBase agent, int periodTimeRead) : base(GenerateId(), sandboxConnection, agent, agent)
        {
            var command = new byte[] { };
            Init(command);
            _periodTimeRead = periodTimeRead;

            // The interval is in milliseconds; AutoReset false makes the timer fire once per
            // Start.
            aTimer = new Timer(_periodTimeRead);
            aTimer.Elapsed += PauseTimer_Elapsed;
            aTimer.AutoReset = false;
        }

        public override CommandSerializer.CommandType CommandType
        {
            get 
            {
                return CommandSerializer.CommandType.PAUSE; 
            }
        }

        public override void Run()
        {
            // Nothing is written to the agent, unlike the base Run.
            aTimer.Start();
            return;
        }
        private void PauseTimer_Elapsed(object sender, EventArgs e)
        {
            aTimer.Stop();
            GC.KeepAlive(aTimer);
            // Raised on the timer's thread pool thread, not the caller of Run.
            RaiseCommandCompleted();
        }

        public override bool Cancel()
        {
            aTimer.Elapsed -= PauseTimer_Elapsed;
            aTimer.Dispose();
            aTimer.Close();

            // A second Cancel returns early. The first one raises Completed before marking the
            // command canceled, so subscribers still see IsCanceled false.
            if (IsCanceled)
            {
                return IsCanceled;
            }
            RaiseCommandCompleted();
            IsCanceled = true;
            return IsCanceled;
        }
    }
}
