namespace Sandbox
{
    // несответствия оболочек, подхваченные СанБоксом
    public enum SelfDiagnosticCode
    {
        // код диагностики проблемы, при которой адресат события по какой-то причине не обработал его вовремя (возможно вообще не обработал)
        sdcTimerProcHangs = 0,

        /// <summary>
        /// Raised when an exception is caught.
        /// </summary>
        sdcException = 1,

        // Код диагностики обнаружения окна
        sdcWindowDetected = 2,

        /// <summary>
        /// Прога - подопытная сгорела
        /// </summary>
        sdcHostCrashed = 3,

        /// <summary>
        /// Неизвестная ошибка
        /// </summary>
        sdcStdException = 4,

        /// <summary>
        /// Утечка памяти - требуется перезапуск
        /// </summary>
        sdcMemoryLeak = 5
    }


}
