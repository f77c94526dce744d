/*
 * Sends a firmware image file to the agent as an IMAGE command. The constructor reads the whole
 * file, serializes it with its name and the target module, deflates it and calls Init. With no
 * file name it records an error and calls Init with an empty packet, and ProcessResult returns
 * nothing if canceled.
 */
#region using

using System.Collections.Generic;
using System.IO;
using Grid;
using VELRENIA.Model.DLMS;
using Sandbox;
using CommandSerializer = VELRENIA.Model.DLMS.CommandSerializer;

#endregion

namespace VELRENIA.Model
{
    public sealed class DeviceTransferImageCommand : DeviceCommand
    {
        protected override IEnumerable<string> ProcessResult()
        {
            // No property list is passed to Read for image results.
            return IsCanceled ? new string[0] : CommandSerializer.Read(Result, CommandType, null);
        }

        public DeviceTransferImageCommand(SandboxConnectionEx sandboxConnection, IObjectBase agent, string imageFileName, Module module)
            : base(GenerateId(), sandboxConnection, agent, agent)
        {
            if (imageFileName != null)
            {
                // The whole file is read into memory. File.ReadAllBytes throws if the path does
                // not exist, so the command is never created.
                byte[] bytes = File.ReadAllBytes(imageFileName);
                byte[] packet = CompressionUtils.Gzip.Deflate(CommandSerializer.Write(Id, CommandType, imageFileName, bytes, module));
                Init(packet);
            }
            else
            {
                byte[] packet = new byte[0];
                // Agent is read from the base, which the constructor has already run, so it is
                // available here.
                Errors = new[] { "Для устройства типа " + Agent.Definition.Name + " нет прошивки в пакете." };
                Init(packet);
            }
        }

        public override CommandSerializer.CommandType CommandType
        {
            get { return CommandSerializer.CommandType.IMAGE; }
        }
    }
}
