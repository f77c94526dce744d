/*
 * Event payload carrying a sequence of object commands, stored as given and settable only through
 * the constructor.
 */
using System;
using System.Collections.Generic;
using Grid.Commands;

namespace Sandbox
{
	public class ObjectsCommandsResultsArgs : EventArgs
	{
		public ObjectsCommandsResultsArgs(IEnumerable<IObjectCommand> commands)
		{
			Commands = commands;
		}

		public IEnumerable<IObjectCommand> Commands
		{
			get;
			private set;
		}
	}
}
