/*
 * A relay-command notification tagged with a Stage. The private constructor limits it to the
 * shared Before and After instances.
 */
namespace VELRENIA.Model.Messages
{
    public class RelayCommandMessage
    {
        public Stage Stage { get; private set; }

        private RelayCommandMessage(Stage stage)
        {
            Stage = stage;
        }

        public static RelayCommandMessage Before = new RelayCommandMessage(Stage.Before);
        public static RelayCommandMessage After = new RelayCommandMessage(Stage.After);
    }
}
