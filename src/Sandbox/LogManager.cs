/*
 * Hands out a numeric id per log name under a lock, so concurrent callers asking for different new
 * names get different ids.
 */
using System.Collections.Generic;
using OPCBase;
using OPCSandboxLib;

namespace Sandbox
{
    public class LogManager
    {
        private readonly Dictionary<string, uint> _logsMap;
        private readonly object _guard;

        public LogManager()
        {
            _guard = new object();
            _logsMap = new Dictionary<string, uint>();
        }

        public string LogsPath { get; set; }

        public uint GetLogFile(string logName)
        {
            lock(_guard)
            {
                if (_logsMap.ContainsKey(logName))
                    return _logsMap[logName];

                // The first distinct name gets 1, the next 2, and so on. For example, asking for
                // a, b, a gives 1, 2, 1. Count + 1 stays unique because no entry is ever removed.
                uint result = (uint)_logsMap.Count + 1;
                _logsMap[logName] = result; 
                return result;
            }
        }
    }
}
