[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Grid.Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Valnevia.Journal.Viewer")]

namespace Valnevia.Journal
{
    /// <summary>
    /// Код события журнала; хранится как int.
    /// </summary>
    public enum Code
    {
        System = 1,
        Failure = 2,
        FailCommit = 3,
        DeviceError = 4,
        DALError = 5,
        DataMinerError = 6,
        InvalidExecutionElement = 7,
        UnexpectedError = 8
    }

    /// <summary>
    /// Тип значения записи; хранится как int.
    /// </summary>
    public enum TypeOfValue
    {
        Bool, String, SByte, Byte, Char, Short, UShort, Int, UInt, Long, ULong, Float, Double, DateTime, DateTimeOffset, ByteArray
    }

    /// <summary>
    /// Результат записи в журнал.
    /// </summary>
    public enum OperationResult
    {
        Success, DbSaveFail, UnknownProductId, UnknownModuleId, GeneralFail, HostNameNotSet, SourceHostNameNotSet
    }
}
