namespace Grid.Commands
{
    /// <summary>
    /// The owner's calls on a command (a command manager's, a command's creator's): they go through
    /// the command's IObjectCommandInternals.
    /// </summary>
    public static class ObjectCommandExtensions
    {
        public static void SetState(this IObjectCommand command, string state)
        {
            ((IObjectCommandInternals)command).SetState(state);
        }

        public static void SetState(this IObjectCommand command, CommandResult result, string state, double progress)
        {
            ((IObjectCommandInternals)command).SetState(result, state, progress);
        }

        public static void SetResult(this IObjectCommand command, CommandResult result)
        {
            ((IObjectCommandInternals)command).SetResult(result);
        }

        public static void SetPeriod(this IObjectCommand command, int period)
        {
            ((IObjectCommandInternals)command).SetPeriod(period);
        }

        public static void Complete(this IObjectCommand command)
        {
            ((IObjectCommandInternals)command).Complete();
        }

        /// <summary>
        /// True once the command has a final result: neither queued nor in progress.
        /// </summary>
        public static bool IsCompleted(this IObjectCommand command)
        {
            return command.Result != CommandResult.Queued && command.Result != CommandResult.Processing;
        }
    }
}
