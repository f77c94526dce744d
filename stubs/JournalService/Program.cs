// Stand-in for the journal service program, which is not in the repository: runs the in-memory
// JournalService on 127.0.0.1 at the given port (default 9077, the writer's and viewer's default)
// until Enter is pressed.
using System;

namespace Valnevia.Journal.StandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (var service = new JournalService(args.Length > 0 ? int.Parse(args[0]) : 9077))
            {
                Console.WriteLine("Journal service stand-in on 127.0.0.1:{0}; Enter stops it.", service.Port);
                Console.ReadLine();
            }
        }
    }
}
