using System;
using Grid;

namespace Grid.Events
{
    /// <summary>
    /// This is an asynchronous read. StartGet returns at once, and the results then arrive through
    /// NewGetEventsPacket as packets that carry the request id.
    /// </summary>
    public interface IEventsStorage2
    {
        /// <summary>
        /// Запуск выборки
        /// </summary>
        /// <param name="requestParams">Параметры выборки</param>
        StartGetResult StartGet(EventsRequestParamsFull requestParams);

        /// <summary>
        /// Получение количества событий из БД
        /// </summary>
        /// <param name="requestParams">Параметры выборки</param>
        /// <returns>Количество записей</returns>
        int GetEventsCount(EventsRequestParams requestParams);

        /// <summary>
        /// A cancelled request is identified by the id from StartGetResult.
        /// </summary>
        void CancelRequest(int requestId);

        event EventHandler<NewGetEventsPacketArgs> NewGetEventsPacket;
    }
}
