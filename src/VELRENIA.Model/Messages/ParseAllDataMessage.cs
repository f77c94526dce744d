/*
 * Two shared marker instances, ForRead and ForWrite, that carry no data and differ only by
 * reference.
 */
namespace VELRENIA.Model.Messages
{
    public class ParseAllDataMessage
    {
        public static readonly ParseAllDataMessage ForRead = new ParseAllDataMessage(){};
        public static readonly ParseAllDataMessage ForWrite = new ParseAllDataMessage(){};
    }
}
