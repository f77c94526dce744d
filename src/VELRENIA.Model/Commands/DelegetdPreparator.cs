/*
 * Wraps a caller-supplied title and command-building function as an ICommandsPreparatorModel, so
 * command lists can be produced without a dedicated class.
 */
using System;
using System.Collections.Generic;
using VELRENIA.Utils;
using Sandbox;

namespace VELRENIA.Model.Commands
{
    /// <summary> Готовит команды на основе делегата getСommandsFunc и переданного заголовка </summary>
    public class DelegetdPreparator : ICommandsPreparatorModel
    {
        private readonly string _title;
        private readonly Func<SandboxConnectionEx, IEnumerable<DeviceCommand>> _getCommandsFunc;

        public DelegetdPreparator(string title, Func<SandboxConnectionEx, IEnumerable<DeviceCommand>> getCommandsFunc)
        {
            _title = title;
            _getCommandsFunc = getCommandsFunc;
        }

        public IEnumerable<DeviceCommand> GetCommands(SandboxConnectionEx sandboxConnection)
        {
            // Runs the stored delegate on every call without caching, and the constructor does not
            // check either argument for null.
            return _getCommandsFunc(sandboxConnection);
        }

        public string Title 
        {
            get { return _title; }
        }
    }
}
