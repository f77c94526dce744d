using System;
using System.Collections.Generic;
using OPCBase;
using Grid.Commands;

namespace Sandbox
{
    public class ObjectCommandResult
    {
        public IObject Object = null;
        public Object SandboxObject = null;

        public int Id = 0;
        public int CommandType = 0;
        public CommandResult Result;
        public int ResultType = 0;
        public readonly Dictionary<Grid.PropertyType, object> Args = new Dictionary<Grid.PropertyType, object>();

        /// <summary>
        /// The stored value is converted to the runtime type of the default (taken as it is when the
        /// default is null); a value that cannot convert throws.
        /// </summary>
        public T Get<T>(Grid.PropertyType arg, T defalt)
        {
            object obj;

            if(Args.TryGetValue(arg, out obj))
                return defalt == null ? (T)obj : (T)(Convert.ChangeType(obj, defalt.GetType()));

            return defalt;
        }
    }
}
