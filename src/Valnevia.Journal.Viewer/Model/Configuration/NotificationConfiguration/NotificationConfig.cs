namespace Valnevia.Journal.Viewer.Model.Configuration.NotificationConfiguration
{
    public class NotificationParams
    {
        public bool IsBalloonNotificationEnabled { get; set; }
        public bool IsAutoShowWindowEnabled { get; set; }
    }

    /// <summary>
    /// Оповещение о новом событии по его уровню: всплывающее сообщение с уровня Warning, показ окна
    /// для Critical.
    /// </summary>
    public static class NotificationConfig
    {
        public static NotificationParams GetParams(EventLevels level)
        {
            return new NotificationParams
            {
                IsBalloonNotificationEnabled = level >= EventLevels.Warning,
                IsAutoShowWindowEnabled = level == EventLevels.Critical
            };
        }
    }
}
