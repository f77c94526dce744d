using System;
using System.Collections.Generic;
using Grid.Events;

namespace AddressSpaceStorage.DAL
{
  /// <summary>
  /// Event log storage in the PROTOCOL table; acknowledgement fields ACK, ACK_TIME and
  /// ACK_FAMILY_NAME are part of each row.
  /// </summary>
  public interface IDalEvents
  {
    void AddEvents(DbObjects.TblEvents events);

    /// <summary>
    /// Takes a full event row as built by the caller; the shown interface does not say which
    /// columns identify the row to update.
    /// </summary>
    void AddEventUpdating(DbObjects.TblEvents events);

    IEnumerable<DbObjects.TblEvents> GetEvents(IEnumerable<int> objects, DateTime timeBegin, DateTime timeEnd);

    /// <summary>
    /// Получить события для объектов из списка.
    /// </summary>
    /// <param name="objects">Список идентификаторов объектов.</param>
    /// <param name="time">Точка по времени, относительно которой надо отбирать события на объектах.</param>
    /// <param name="isTimeBegin">Смысл точки по времени - начало отбора.</param>
    /// <returns>События на объектах.</returns>
    IEnumerable<DbObjects.TblEvents> GetEvents(IEnumerable<int> objects, DateTime time, bool isTimeBegin);

    /// <summary>
    /// Unlike the overloads with time bounds, this one has no time restriction on the selected
    /// events.
    /// </summary>
    IEnumerable<DbObjects.TblEvents> GetEvents(IEnumerable<int> objects);

    IEnumerable<DbObjects.TblEvents> GetEvents(DateTime timeBegin, DateTime timeEnd);

    IEnumerable<DbObjects.TblEvents> GetEvents(DateTime time, bool isTimeBegin);

    /// <summary>
    /// Получить все события.
    /// </summary>
    /// <returns>Все события.</returns>
    IEnumerable<DbObjects.TblEvents> GetEvents();

    /// <summary>
    /// Запись подтверждающих событий и обновление подтверждаемых.
    /// </summary>
    /// <param name="events">Подтверждаемые события.</param>
    /// <param name="time">Время подтверждения.</param>
    /// <param name="ackFamily">Фамилия квитирующего</param>
    /// <param name="comment">Комментарий к квитированию</param>
    void AckEvents(IEnumerable<DbObjects.TblEvents> events, DateTime time, string ackFamily, string comment);

    /// <summary>
    /// Applies one comment text to every event in the list.
    /// </summary>
    void CommentEvents(IEnumerable<DbObjects.TblEvents> events, string comment);

    /// <summary>
    /// Returns a row count, matching TblRowsCount, so a caller can size pages before asking for
    /// TblEvents2 rows.
    /// </summary>
    int GetEventsCount(EventsRequestParams request);

    /// <summary>
    /// Returns TblEvents2 rows, which carry a RowNumber for paging over the same request filters.
    /// </summary>
    IEnumerable<DbObjects.TblEvents2> GetEvents(EventsRequestParamsFull request);
  }
}
