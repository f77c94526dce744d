namespace DlmsCosemUtils.Model
{
    /// <summary>
    /// Прототип обработчика события, изменения прогресса выполнения кадры
    /// </summary>
    /// <remarks>Так как разработчик сможет имет дело только с объектом <c>USBDevice</c>, агрегировать эти события в отдельный класс затруднительно. Не будет соответствия концепции диаграмм.</remarks>
    public delegate void ReportProgressHandler(int percentProgress, object userState);

    /// <summary>
    /// Прототип обработчика проверки корректности ответа
    /// </summary>
    public delegate bool CheckReplyHandler(byte[] data);

    /// <summary>
    /// Прототип обработчика определения окончания выполнения транзакции
    /// </summary>
    public delegate bool CancelWaitHandler();

    /// <summary>
    /// Прототип обработчика проверки корректности ответа с признаком продолжения выполнения транзакции до получения ответа ожидаемой длины.
    /// </summary>
    /// <param name="reply">Массив байт получайемого ответа</param>
    /// <returns><c>true</c>, если текущий ответ является последним; иначе - <c>false</c>- данный ответ будет рассматриваться, как часть ответа ожидаемой длины.</returns>
    public delegate bool CheckContinueHandler(byte[] reply);

    /// <summary>
    /// Прототип обработчика метода последовательного конфигурирования данных (при этом следующая отправляемая команда зависит от ответа на предыдущую)
    /// </summary>
    /// <returns>Запрос на устройство (при пустом значении - конец конфигурирования)</returns>
    public delegate byte[] NextQueryHandler();
}
