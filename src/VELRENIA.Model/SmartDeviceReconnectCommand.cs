using Grid;
using Sandbox;
using System;
using System.Collections.Generic;

namespace VELRENIA.Model
{
    /// <summary>
    /// Команда переподключения устройства, но проверкой результатов внешней проверки.
    /// </summary>
    public sealed class SmartDeviceReconnectCommand : DeviceReconnectCommand
    {
        private readonly Func<bool> _predicate;

        public SmartDeviceReconnectCommand(SandboxConnectionEx sandboxConnection, IObjectBase agent, IEnumerable<IObjectBase> disconnectControls, Func<bool> predicate) : base(sandboxConnection, agent, disconnectControls)
        {
            _predicate = predicate;
        }

        /// <summary>
        /// The predicate is checked each time the command bytes are read; false gives null instead
        /// of the packet.
        /// </summary>
        public override byte[] Command
        {
            get
            {
                if (!_predicate())
                    return null;

                return base.Command;
            }
        }

        /// <summary>
        /// With the predicate false nothing is sent and the command completes at once.
        /// </summary>
        public override void Run()
        {
            if (Command == null)
                RaiseCommandCompleted();
            else
                base.Run();
        }
    }
}
