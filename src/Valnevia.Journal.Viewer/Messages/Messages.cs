/*
 * Defines two message types: ExitMessage carries no data, while ShowNewBalloonMessage carries a
 * title, text, priority and two display flags.
 */
using Valnevia.Journal.Viewer.Model;

namespace Valnevia.Journal.Viewer.Messages
{
    /// <summary>
    /// Просьба к приложению завершиться.
    /// </summary>
    public class ExitMessage
    {
    }

    /// <summary>
    /// Просьба к приложению показать оповещение о новом событии.
    /// </summary>
    public class ShowNewBalloonMessage
    {
        public ShowNewBalloonMessage(string title, string text, EventLevels priority, bool balloonEnabled, bool autoShowWindow)
        {
            Title = title;
            Text = text;
            Priority = priority;
            BalloonEnabled = balloonEnabled;
            AutoShowWindow = autoShowWindow;
        }

        /// <summary>
        /// Each property is get-only and is set only by the constructor, so a message's values
        /// never change after it is created.
        /// </summary>
        public string Title { get; }
        public string Text { get; }
        public EventLevels Priority { get; }
        public bool BalloonEnabled { get; }
        public bool AutoShowWindow { get; }
    }
}
