/*
 * Event argument carrying a sequence of command results, stored as the given reference.
 */
using System;
using System.Collections.Generic;

namespace Sandbox
{
    public class CommandsResultsArgs: EventArgs
    {
        public IEnumerable<ObjectCommandResult> Results { get; private set; }

        public CommandsResultsArgs(IEnumerable<ObjectCommandResult> results) 
        {
            Results = results;
        }
    }
}
