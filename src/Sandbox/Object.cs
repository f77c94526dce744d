/*
 * Wraps an OPC base object and mirrors it as an object in the sandbox server. The constructor
 * links the two objects both ways and registers the wrapper in the shared Objects map. It then
 * asks the server to create the object under its parent's sandbox handle, passing a log id and
 * name from LogManager and four property arrays. The handle the server hands back marks success,
 * and Subscribe later uses that handle to prepare a property group.
 */
using System;
using System.Collections.Generic;
using OPCBase;
using OPCSandboxLib;

namespace Sandbox
{
    public class Object
    {
        uint FSBHandle;
        IObject FOPCBaseObject;
        OPCSandBoxServer FSanboxServer;

        public IObject OPCBaseObject { get { return FOPCBaseObject; } }

        public string FullName { get { return FOPCBaseObject.FullName; } }

        public uint SBHandle { get { return FSBHandle; } }

        public uint SMHandle { get { return (uint)FOPCBaseObject.ID; } }


        /// <summary>
        /// Zero means the server never returned a handle: TypeInfo was null, the parent had no
        /// handle, or the creation call threw.
        /// </summary>
        public bool CreatedInSandbox { get { return FSBHandle != 0; } }

        public Object(Dictionary<uint, Object> Objects, OPCSandBoxServer SandboxServer, IObject ObjectData, ObjectTypeInfo TypeInfo, LogManager Logs)
        {
            FSanboxServer = SandboxServer;
            // The back link is set before the TypeInfo check, so the base object points at this
            // wrapper even when nothing is created in the sandbox.
            ObjectData.SandboxObject = this;

            FOPCBaseObject = ObjectData;
            if (TypeInfo == null)
                return;
            try
            {
                string ModelID;
                uint parentHandle = 0;

                if (ObjectData.Parent != null && ObjectData.Parent.SandboxObject != null)
                {
                    Object parent = ObjectData.Parent.SandboxObject as Object;

                    // This returns before the object is added to Objects, so the child of an
                    // uncreated parent stays out of the map and out of the sandbox. A parent with
                    // no wrapper at all leaves parentHandle at 0 instead.
                    if (!parent.CreatedInSandbox)
                        return;

                    parentHandle = parent.SBHandle;
                }
                // The object is registered before the server call, so its entry stays in the map
                // even if creation then throws and is swallowed.
                Objects[(uint)(ObjectData.ID)] = this;

                string LogName = GetLogName(ObjectData, TypeInfo);

                // All four property arrays follow the order of ObjectData.Properties, so index i
                // in each one describes the same property. FSBHandle is filled only through the
                // out parameter.
                SandboxServer.CreateObjectFast(ObjectData.Name, (uint)ObjectData.ID, (uint)ObjectData.Definition.Type,
                    (uint)ObjectData.Definition.UserID, (uint)ObjectData.Number, (uint)ObjectData.ID, parentHandle,
                    (uint)ObjectData.ID, Logs.GetLogFile(LogName), Logs.LogsPath, Logs.LogsPath, LogName,
                    "Энергетическая система", OPCSandboxLib.ObjectMsgSystem.omsNone,
                    CreatePropIDs(ObjectData.Properties), 
                    CreatePropValues(ObjectData.Properties), 
                    CreatePropTimestamps(ObjectData.Properties),
                    CreatePropQualities(ObjectData.Properties),
                    out FSBHandle, out ModelID);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Walks up from obj itself until it reaches an otNode or the root. If the walk stops on
        /// obj, or obj has no parent, the type's DebugFileName is used alone. For example, an
        /// otNode ancestor with PrintName PS and Number 3, plus DebugFileName breaker, gives
        /// PS_03.breaker.log.
        /// </summary>
        private static string GetLogName(IObject obj, ObjectTypeInfo typeInfo)
        {
            if(obj.Parent == null)
                return typeInfo.DebugFileName;

            var node = obj;

            while(node.Parent != null)
            {
                if(node.Definition.Type == ObjectType.otNode)
                    break;
                node = node.Parent;
            }

            if(node == obj)
                return typeInfo.DebugFileName;

            return string.Format("{0}_{1:D2}.{2}.log", node.Definition.PrintName, node.Number, typeInfo.DebugFileName);
        }

        /// <summary>
        /// FullName and SMHandle read through this field, so they hit a null reference once Clear
        /// has run.
        /// </summary>
        public void Clear()
        {
            FOPCBaseObject = null;
        }

        /// <summary>
        /// Uses SBHandle as it stands and discards the result id the server returns.
        /// </summary>
        public void Subscribe(uint[] PropIDs)
        {
            string ResultID;

            FSanboxServer.PrepareGroupFast(SBHandle, PropIDs, out ResultID);
        }

        /// <summary>
        /// Qualities, timestamps, values and ids are built as separate typed arrays (short,
        /// DateTime, object, uint), all of length Props.Count.
        /// </summary>
        private Array CreatePropQualities(IList<IProperty> Props)
        {
            Array Qualities = Array.CreateInstance(typeof(short), Props.Count);

            for (int I = 0; I < Props.Count; I++)
                Qualities.SetValue(Props[I].Quality.Value, I);

            return Qualities;
        }

        private Array CreatePropTimestamps(IList<IProperty> Props)
        {
            Array TimeStamps = Array.CreateInstance(typeof(DateTime), Props.Count);

            for (int I = 0; I < Props.Count; I++)
                TimeStamps.SetValue(Props[I].Timestamp, I);

            return TimeStamps;
        }

        private Array CreatePropValues(IList<IProperty> Props)
        {
            Array Values = Array.CreateInstance(typeof(object), Props.Count);

            for (int I = 0; I < Props.Count; I++)
                Values.SetValue(Props[I].Value, I);

            return Values;
        }

        private Array CreatePropIDs(IList<IProperty> Props)
        {
            Array PropIDs = Array.CreateInstance(typeof(uint), Props.Count);

            for (int I = 0; I < Props.Count; I++)
                PropIDs.SetValue((uint)Props[I].Definition.ID, I);

            return PropIDs;
        }
    }
}
