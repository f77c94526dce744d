/*
 * Delegate types for the sandbox server's COM event interface, one delegate per event. Each
 * TypeIdentifier ties its delegate to the same library scope GUID plus its own full name, so the
 * runtime treats it as equivalent to the matching type.
 */
namespace OPCSandboxLib
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The GetObjectOPCTag, OnChangePropertyData and SaveReadData handlers each receive a result
    /// object, marshaled as a COM interface, next to the object handle.
    /// </summary>
    [TypeIdentifier("06d86d7b-dba9-49d6-97e9-6783c5839630", "OPCSandboxLib._IOPCSandBoxServerEvents_GetObjectOPCTagEventHandler")]
    public delegate void _IOPCSandBoxServerEvents_GetObjectOPCTagEventHandler([In] uint SMObjectHandle, [In, MarshalAs(UnmanagedType.Interface)] GetObjectOPCTagResult Result);

    [TypeIdentifier("06d86d7b-dba9-49d6-97e9-6783c5839630", "OPCSandboxLib._IOPCSandBoxServerEvents_OnChangePropertyDataEventHandler")]
    public delegate void _IOPCSandBoxServerEvents_OnChangePropertyDataEventHandler([In] uint SMObjectHandle, [In] Array PropertyData, [In, MarshalAs(UnmanagedType.Interface)] CallbackResult Result);

    /// <summary>
    /// Reports changes for several objects in one call, as separate arrays of object handles, ids,
    /// handles, flags, values, timestamps and qualities.
    /// </summary>
    [TypeIdentifier("06d86d7b-dba9-49d6-97e9-6783c5839630", "OPCSandboxLib._IOPCSandBoxServerEvents_OnChangePropertyDataExEventHandler")]
    public delegate void _IOPCSandBoxServerEvents_OnChangePropertyDataExEventHandler([In] Array SMObjectHandles, [In] Array Ids, [In] Array Handles, [In] Array Flags, [In] Array Values, [In] Array Timestamps, [In] Array Qualities);

    [TypeIdentifier("06d86d7b-dba9-49d6-97e9-6783c5839630", "OPCSandboxLib._IOPCSandBoxServerEvents_OnCommandsResultsEventHandler")]
    public delegate void _IOPCSandBoxServerEvents_OnCommandsResultsEventHandler([In] Array Results);

    /// <summary>
    /// Per the MarshalAs settings, moduleName arrives as a BSTR and eventData as a VARIANT.
    /// </summary>
    [TypeIdentifier("06d86d7b-dba9-49d6-97e9-6783c5839630", "OPCSandboxLib._IOPCSandBoxServerEvents_OnDiagnosticEventEventHandler")]
    public delegate void _IOPCSandBoxServerEvents_OnDiagnosticEventEventHandler([In, MarshalAs(UnmanagedType.BStr)] string moduleName, [In] int eventCode, [In] int objectHandle, [In, MarshalAs(UnmanagedType.Struct)] object eventData);

    /// <summary>
    /// Measures arrive as nine separate arrays, from object ids through sources, with each
    /// interval's bounds split across TimesBegin and TimesEnd.
    /// </summary>
    [TypeIdentifier("06d86d7b-dba9-49d6-97e9-6783c5839630", "OPCSandboxLib._IOPCSandBoxServerEvents_OnMeasuresEventHandler")]
    public delegate void _IOPCSandBoxServerEvents_OnMeasuresEventHandler([In] Array SMObjectIds, [In] Array Types, [In] Array IntervalsTypes, [In] Array Values, [In] Array ValuesInterpretations, [In] Array TimesBegin, [In] Array TimesEnd, [In] Array Validities, [In] Array Sources);

    /// <summary>
    /// Object events arrive as four arrays: object ids, event codes, event data and timestamps.
    /// </summary>
    [TypeIdentifier("06d86d7b-dba9-49d6-97e9-6783c5839630", "OPCSandboxLib._IOPCSandBoxServerEvents_OnObjectEventsEventHandler")]
    public delegate void _IOPCSandBoxServerEvents_OnObjectEventsEventHandler([In] Array SMObjectIds, [In] Array EventCodes, [In] Array EventDatas, [In] Array Timestamps);

    [TypeIdentifier("06d86d7b-dba9-49d6-97e9-6783c5839630", "OPCSandboxLib._IOPCSandBoxServerEvents_SaveReadDataEventHandler")]
    public delegate void _IOPCSandBoxServerEvents_SaveReadDataEventHandler([In] uint SMObjectHandle, [In] bool Save, [In, MarshalAs(UnmanagedType.Interface)] SaveDataResult Result);
}
