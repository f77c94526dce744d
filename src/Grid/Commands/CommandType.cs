namespace Grid.Commands
{
    /// <summary>
    /// Тип команд
    /// </summary>
  public enum CommandType
  {
      /// <summary>
      /// Codes are explicit and not in declaration order; new commands need an unused value in the
      /// 700000 range.
      /// </summary>
      Cancel = 700003,                 // Отмена команды
      // Запрос данных с прибора
      InitializeQuery = 700004,
      QueryNetMap = 700005,       // Запрос Карта сети
      QueryCurrentData = 700010,  // Запрос Текущих данных
      QueryEventsLog = 700012,    // Запрос журнала событий
      QueryEventsLogByInterval = 700013, // Запрос журнала событий за интервал
      QueryByInterval = 700015,   // Запрос данных за интервал
      QueryRawDataByInterval = 700018, // Запрос данных за интервал (в сыром виде)
      QueryTime = 700021,            // Запрос времени устройства
      // Установки на устройстве
      TurnItOn = 700007,          // Включить нагрузку
      TurnItOff = 700008,         // Выключить нагрузку
      SyncTime = 700011,          // Установить время на приборе в соответствии с настройками ПО на ПК
      ShiftTime = 700020,	    // Сдвинуть время - относительная установка времени
      StartConfigSession = 700032,       // Начать сессию конфигурирования (записи)
      TurnOnDaylightSaving = 700016,     // Включить переход на зимнее/летнее время (функцию часов)
      TurnOffDaylightSaving = 700017,    // Выключить переход на зимнее/летнее время (функцию часов)
      // Работа с файлами
      SendFile = 700023,				// Отправить Файл в object
      RecieveFile = 700024,				// Получить Файл в object
      RemoveFile = 700029,      		// Удалить Файл в object
      ExecuteCommandLineWithoutResult = 700026,
      ExecuteCommandLine = 700025,
      /// <summary>
      /// CommandSequence sits outside the 7000xx block, at 710007.
      /// </summary>
      CommandSequence = 710007,         // Выполнить последовательность команд
      SwiftCommand = 700030,


      // Новое API
      WriteParameter = 700036,          // Пишет значение параметра прибора
      ReadParameter = 700035,          // Читает значение параметра прибора

      QueryCurrentDataRay = 700037,     // Запрос текущий данных со слоёв ниже контроллера                    

      SendCommandTu = 700038,          // Команда ТУ

      /// <summary>
      /// Highest code in the 7000xx block; the declaration fixes the value only.
      /// </summary>
      FakeHolesKiller = 709999,

      // Другие имена тех же команд (в имени ..._7000xx указан код команды)
      Scan = QueryNetMap,
      SET_METER_TIME = SyncTime,
      QoS10Command = QueryCurrentData,
      CheckTimeSynchronization_700011 = SyncTime,
      SetTimeSynchronization_700012 = QueryEventsLog,
      ReadEvents_700013 = QueryEventsLogByInterval,
      ReadProperties_700015 = QueryByInterval,
      GetTimeSynchronization_700014 = 700014,
      QoS_Time = 700039          // Запрос/установка времени пакетом DLMS
  };
}
