/*
 * Pairs a message type with an optional IObjectBase object. When only the type is passed, the
 * object is null.
 */
using Grid;

namespace VELRENIA.Model.Messages
{
    public class StateConfiguratorMessage
    {
        public StateConfiguratorMessageType MessageType { get; private set; }
        public IObjectBase Object { get; private set; }

        public StateConfiguratorMessage(StateConfiguratorMessageType messageType, IObjectBase @object = null)
        {
            MessageType = messageType;
            Object = @object;
        }

    }
}
