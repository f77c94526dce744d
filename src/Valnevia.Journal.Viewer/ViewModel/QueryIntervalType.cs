/*
 * Internal choice among three intervals: a day, a week or a month.
 */
namespace Valnevia.Journal.Viewer.ViewModel
{
    internal enum QueryIntervalType
    {
        Day, Week, Month
    }
}
