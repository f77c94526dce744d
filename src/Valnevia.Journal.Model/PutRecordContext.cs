/*
 * Groups four string-keyed dictionaries of host, source host, user and parameter entities. The
 * constructor creates each one empty, so callers can add to them without null checks.
 */
using Valnevia.Journal.Model.Entity;
using System.Collections.Generic;

namespace Valnevia.Journal.Model
{
    /// <summary>
    /// Контекст запись записи.
    /// </summary>
    internal class PutRecordContext
    {
        public Dictionary<string, Host> NewHosts;
        public Dictionary<string, SourceHost> NewSourceHosts;
        public Dictionary<string, User> NewUsers;
        public Dictionary<string, Parameter> NewParameters;

        public PutRecordContext()
        {
            NewHosts = new Dictionary<string, Host>();
            NewSourceHosts = new Dictionary<string, SourceHost>();
            NewUsers = new Dictionary<string, User>();
            NewParameters = new Dictionary<string, Parameter>();
        }
    }
}
