/*
 * A read-configuration notification tagged with a Stage. The constructor is private, so only the
 * shared Before, After and AfterAll instances exist and can be compared by reference.
 */
namespace VELRENIA.Model.Messages
{
    public class ReadConfigMessage
    {
        public Stage Stage { get; private set; }

        private ReadConfigMessage(Stage stage)
        {
            Stage = stage;
        }
        public static readonly ReadConfigMessage Before = new ReadConfigMessage(Stage.Before);
        public static readonly ReadConfigMessage After = new ReadConfigMessage(Stage.After);
        public static readonly ReadConfigMessage AfterAll = new ReadConfigMessage(Stage.AfterAll);
    }
}
