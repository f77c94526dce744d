/*
 * State shared by configuration views: the address space and property aggregator, the current
 * selection at three levels, custom values for reads, time and date, reconnect settings and the
 * sandbox connection.
 */
using System.Collections.Generic;
using Grid;
using Sandbox;
using System;
using VELRENIA.Model.DLMS;

namespace VELRENIA.Model
{
    public interface IStateConfigurator
    {
        bool IsTemplateEditor { get; }
        IAddressSpace AddressSpace { get; }
        PropertyAggregator Aggregator { get; }
        IEnumerable<IObjectBase> SelectedLevel1Objects { get; }
        IObjectBase SelectedLevel2Object { get; }
        /// <summary>
        /// SelectedLevel2Tag is settable while SelectedLevel3Tag is read-only, so only the
        /// level-two tag can be assigned through this interface.
        /// </summary>
        TagID SelectedLevel2Tag { get; set; }
        IObjectBase SelectedLevel3Object { get; }
        TagID SelectedLevel3Tag { get; }
        IEnumerable<IPropertyBase> CustomReadProperties { get; set; }
        SandboxConnectionEx SandboxConnection { get; }
        DateTime CustomTime { get; set; }
        DateTime CustomDate { get; set; }
       
        ReconnectMode ReconnectMode { get; set; }
        bool RemoteCustomerDisplay { get; set; }

        DeviceStateParser DeviceStateParser { get; }
        ActionsDictionary ThresholdActionsDictionary { get; }
        ActionsDictionary RelayActionsDictionary { get; }
    }
}
