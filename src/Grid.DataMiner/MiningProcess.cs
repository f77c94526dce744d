/*
 * Defines the miner's lifecycle states, the per-task states, and the contract of a miner that owns
 * a metering storage, data downloaders, device scanners and a mobile poll, and accepts plugins
 * that are started and stopped asynchronously. Start and Stop come in blocking and Task-returning
 * forms, and StateChanged reports moves between State values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Grid.DataMiner.Mobile;

namespace Grid.DataMiner
{
    [Serializable]
    [DataContract]
    public enum State
    {
        [EnumMember]
        Stopped = 0,
        [EnumMember]
        Starting,
        [EnumMember]
        Working,
        [EnumMember]
        Stopping,
        [EnumMember]
        OperatorOnLine,

        /// <summary>
        /// Started has the same value as Working, so a comparison with either name matches.
        /// </summary>
        Started = Working
    }

    /// <summary>
    /// NeedToRun is 0, so new task fields start as needing to run. The names after Disabled are
    /// the same states under the names 005 uses.
    /// </summary>
    [Serializable]
    [DataContract]
    public enum TaskState
    {
        [EnumMember]
        NeedToRun = 0,
        [EnumMember]
        Running,
        [EnumMember]
        Completed,
        [EnumMember]
        Failed,
        [EnumMember]
        Disabled,

        Ready = NeedToRun,
        Work = Running,
        CompletedWithErrors = Failed,
        Deactivated = Disabled
    }

    public interface IMiner
    {
        State State { get; }
        IMeteringsStorage MeteringStorage { get; set; }
        IList<IDeviceDataDownloader> DataDownloaders { get; set; }
        IList<IDeviceScanner> DeviceScanners { get; set; }
        /// <summary>
        /// The full name is needed because Grid.DataMiner declares its own IMiner, which would
        /// otherwise be chosen here.
        /// </summary>
        Grid.DataMiner.Mobile.IMiner MobilePoll { get; set; }

        void AddPlugin(IPlugin plugin);
        Task StartAsync();
        void Start();
        Task StopAsync();
        void Stop();
        
        event EventHandler<MinerStateChangedArgs> StateChanged;
        event EventHandler<NewDevicesArgs> NewDevicesDetected;
    }

    public interface IPlugin
    {
        Task StartAsync();
        Task StopAsync();
    }

}
