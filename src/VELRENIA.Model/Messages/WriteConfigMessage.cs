/*
 * A write-configuration notification exposed as five shared instances keyed by Stage. Rewrite
 * shares the Instance stage but sets AskRewrite. CanWrite starts true and is the only settable
 * property. A change to it on a shared instance stays for every later user of that instance.
 */
namespace VELRENIA.Model.Messages
{
    public class WriteConfigMessage
    {
        public Stage Stage { get; private set; }

        public bool CanWrite { get; set; }

        public bool AskRewrite { get; private set; }

        private WriteConfigMessage(Stage stage, bool rewrite = false)
        {
            Stage = stage;
            CanWrite = true;
            AskRewrite = rewrite;
        }
        public static readonly WriteConfigMessage Before = new WriteConfigMessage(Stage.Before, false);
        public static readonly WriteConfigMessage After = new WriteConfigMessage(Stage.After, false);
        public static readonly WriteConfigMessage Instance = new WriteConfigMessage(Stage.Instance, false);
        public static readonly WriteConfigMessage AfterAll = new WriteConfigMessage(Stage.AfterAll, false);
        public static readonly WriteConfigMessage Rewrite = new WriteConfigMessage(Stage.Instance, true);
    }
}
