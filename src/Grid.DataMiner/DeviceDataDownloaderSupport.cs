using System;
using Grid.Commands;

namespace Grid.DataMiner
{
    /// <summary>
    /// Event data for a finished device poll; the timestamp is taken from the local clock when the
    /// args are built, not when the command ended.
    /// </summary>
    public class DevicePollCompletedArgs : EventArgs
    {
        public IObjectBase Device;
        public DevicePollStatus PollStatus;
        public DateTime TimeStamp;
        public IObjectCommand Command;

        /// <summary>
        /// Инициализация указанной командой и прочитанными результатами
        /// </summary>
        /// <param name="command">Команда</param>
        public DevicePollCompletedArgs(IObjectCommand command)
        {
            // Reads command.Object and command.Result, so a null command throws here.
            Device = command.Object;
            PollStatus = CommandResultToDevicePollStatus(command.Result);
            TimeStamp = DateTime.Now;
            Command = command;
        }

        /// <summary>
        /// Инициализация указанной командой и прочитанными результатами
        /// </summary>
        /// <param name="command">Команда</param>
        /// <param name="status"> </param>
        /// <param name="device"> </param>
        public DevicePollCompletedArgs(IObjectCommand command, DevicePollStatus status, IObjectBase device)
        {
            // The device is passed in rather than taken from the command, so it may differ from
            // command.Object.
            Device = device;
            PollStatus = status;
            TimeStamp = DateTime.Now;
            Command = command;
        }

        /// <summary>
        /// Преобразует результат команды в финальный статус опроса устройства
        /// </summary>
        /// <param name="result">Результат команды</param>
        /// <returns>Финальный статус опроса устройства</returns>
        private DevicePollStatus CommandResultToDevicePollStatus(CommandResult result)
        {
            // Any result other than Error, Success or Cancelled maps to Unknown.
            if (result == CommandResult.Error)
                return DevicePollStatus.Bad;
            if (result == CommandResult.Success)
                return DevicePollStatus.Good;
            // The cancelled outcome maps to the member spelled Chanceled, which must stay spelled
            // that way for existing callers.
            if (result == CommandResult.Cancelled)
                return DevicePollStatus.Chanceled;
            return DevicePollStatus.Unknown;
        }
    }

    public class DevicePollProgressChangedArgs : EventArgs
    {
        public IObjectBase device;
        public double Progress;
    }
}
