/*
 * Packages a request from CommandSerializer.ActivatePassiveTariff for one activity calendar object
 * into a DeviceCommand for the agent. The constructor serializes, deflates and passes the packet
 * to Init, and ProcessResult later decodes Result against the root object's DLMS properties.
 */
#region using

using System.Collections.Generic;
using Grid;
using VELRENIA.Model.DLMS;
using VELRENIA.Utils;
using Sandbox;
using CommandSerializer = VELRENIA.Model.DLMS.CommandSerializer;

#endregion

namespace VELRENIA.Model
{
    public sealed class ActivatePassiveTariffCommand : DeviceCommand
    {
        protected override IEnumerable<string> ProcessResult()
        {
            return IsCanceled ? new string[0] : CommandSerializer.Read(Result, CommandType, RootObject.DLMSProperties(true));
        }

        public ActivatePassiveTariffCommand(SandboxConnectionEx sandboxConnection, IObjectBase agent, IObjectBase activityCalendarObject)
            : base(GenerateId(), sandboxConnection, agent, agent)
        {
            // CommandType is read here, while the base is still being constructed, so its override
            // must return a constant.
            byte[] packet = CompressionUtils.Gzip.Deflate(CommandSerializer.ActivatePassiveTariff(Id, CommandType, activityCalendarObject));
            Init(packet);
        }

        public override CommandSerializer.CommandType CommandType
        {
            get { return CommandSerializer.CommandType.ACTION; }
        }
    }
}
