// Stand-in for the interfaces of the sandbox server's type library (OPCSandboxLib, LIBID
// 06d86d7b-dba9-49d6-97e9-6783c5839630). The real server is an out-of-process COM program that loads
// the device driver plug-ins and talks to the meters; it can't be had here. These are the members
// Sandbox.Host and Sandbox.Object call, as plain managed interfaces; OPCSandBoxServer.cs beside this
// file is the in-process server behind them. The delegates and the enums are the first commit's
// (src/OPCSandboxLib).
namespace OPCSandboxLib
{
    using System;

    /// <summary>
    /// An object type a loaded plug-in drives: Type is the OPCBase.ObjectType, SubType the
    /// definition's UserID; DebugFileName goes into the plug-in's log file name.
    /// </summary>
    public interface ObjectTypeInfo
    {
        uint Type { get; }
        uint SubType { get; }
        string DebugFileName { get; }
    }

    /// <summary>
    /// A property value written to an object of the sandbox (SetTagDataEx).
    /// </summary>
    public interface SetTagData
    {
        uint ID { get; set; }
        short Quality { get; set; }
        uint SBObjectHandle { get; set; }
        DateTime Timestamp { get; set; }
        object Value { get; set; }
    }

    /// <summary>
    /// A command for an object of the sandbox, with its arguments; Result is set when it is pushed.
    /// </summary>
    public interface ObjectCommand
    {
        void AddArg(uint Type, string Name, object Value);
        ObjectCommandResult Result { get; }
    }

    public interface ObjectsFactory
    {
        SetTagData CreateSetTagData();
        ObjectCommand CreateObjectCommand(uint TypeID, uint CommandID, uint SBHandle, uint Period);
    }

    public interface GetObjectOPCTagResult
    {
        int ErrorCode { get; set; }
        string ObjectTag { get; set; }
    }

    public interface CallbackResult
    {
        int ErrorCode { get; set; }
    }

    public interface SaveDataResult
    {
        object Data { get; set; }
        int ErrorCode { get; set; }
    }

    public interface ChangePropertyData
    {
        void GetData(out uint ID, out uint Handle, out uint Flag, out object Value, out DateTime Timestamp, out short Quality);
    }
}
