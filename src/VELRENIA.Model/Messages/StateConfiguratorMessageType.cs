namespace VELRENIA.Model.Messages
{
    /// <summary>
    /// перечисление с указанием конкретных сообщений, обрабатываемых
    /// StateConfigurator
    /// </summary>
    public enum StateConfiguratorMessageType : int
    {
        /// <summary>
        /// Сообщение об изменении объекта L = 1
        /// </summary>
        Level1ObjectChanged = 0,

        /// <summary>
        /// Сообщение об изменении объекта L=2
        /// </summary>
        Level2ObjectChanged = 1,

        /// <summary>
        /// Сообщение об изменении объекта L=3
        /// </summary>
        Level3ObjectChanged = 2
    }
}
