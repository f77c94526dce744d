/*
 * Holds a snapshot of device totals, completion counts, progress values and the online and failed
 * device lists, and reports updates through two events. Every setter is private, so Set is the
 * only way to change state from outside. Set assigns each value in turn, which raises a
 * PropertyChanged per changed property, and then raises one Changed event for the whole update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Grid;
using Thread.Utils;

namespace Grid.DataMiner.Mobile
{
public class Statistics : IStatistics, INotifyPropertyChanged
{
/// <summary>
/// Both lists start empty, so OnlineDevices and FailedDevices return an empty sequence before the
/// first Set.
/// </summary>
public Statistics()
{
_onlineDevices = new List<IObjectBase>();
_failedDevices = new List<IObjectBase>();
}
public int TotalDeviceCount
{
get { return _totalDeviceCount; }
// Equal values return early, so setting 5 twice raises PropertyChanged only once.
private set
{
if( value == _totalDeviceCount )
return;
_totalDeviceCount = value;
NotifyPropertyChanged( "TotalDeviceCount" );
}
}
public int TotalCompletedDeviceCount
{
get { return _totalCompletedDeviceCount; }
private set
{
if( value == _totalCompletedDeviceCount )
return;
_totalCompletedDeviceCount = value;
NotifyPropertyChanged( "TotalCompletedDeviceCount" );
}
}
public double TotalProgress
{
get { return _totalProgress; }
private set
{
// Doubles are compared exactly, so even a tiny difference counts as a change and notifies.
if( value == _totalProgress )
return;
_totalProgress = value;
NotifyPropertyChanged( "TotalProgress" );
}
}
public int OnlineDeviceCount
{
get { return _onlineDeviceCount; }
private set
{
if( value == _onlineDeviceCount )
return;
_onlineDeviceCount = value;
NotifyPropertyChanged( "OnlineDeviceCount" );
}
}
public int OnlineCompletedDeviceCount
{
get { return _onlineCompletedDeviceCount; }
private set
{
if( value == _onlineCompletedDeviceCount )
return;
_onlineCompletedDeviceCount = value;
NotifyPropertyChanged( "OnlineCompletedDeviceCount" );
}
}
public double OnlineProgress
{
get { return _onlineProgress; }
private set
{
if( value == _onlineProgress )
return;
_onlineProgress = value;
NotifyPropertyChanged( "OnlineProgress" );
}
}
public IEnumerable<IObjectBase> OnlineDevices
{
get { return _onlineDevices; }
// Unlike the counts, lists notify on every assignment; ToList stores a new list, so later changes
// to the caller's sequence are not seen.
private set
{
_onlineDevices = value.ToList();
NotifyPropertyChanged( "OnlineDevices" );
}
}
public IEnumerable<IObjectBase> FailedDevices
{
get { return _failedDevices; }
private set
{
_failedDevices = value.ToList();
NotifyPropertyChanged( "FailedDevices" );
}
}
public void Set( int totalDeviceCount,
                 int totalCompletedDeviceCount,
                 double totalProgress,
                 int onlineDeviceCount,
                 int onlineCompletedDeviceCount,
                 double onlineProgress,
                 IEnumerable<IObjectBase> onlineDevices,
                 IEnumerable<IObjectBase> failedDevices = null )
{
TotalDeviceCount = totalDeviceCount;
TotalCompletedDeviceCount = totalCompletedDeviceCount;
TotalProgress = totalProgress;
OnlineDeviceCount = onlineDeviceCount;
OnlineCompletedDeviceCount = onlineCompletedDeviceCount;
OnlineProgress = onlineProgress;
// A null argument keeps the previous list rather than clearing it.
if( onlineDevices != null )
OnlineDevices = onlineDevices;
if( failedDevices != null )
FailedDevices = failedDevices;
// Changed fires on each call that has subscribers, even if no value changed; the two flags tell
// handlers whether the lists were replaced.
if( Changed != null )
new StatisticsChangedArgs( this, onlineDevices != null, failedDevices != null ).Raise( this, ref Changed );
}
public event EventHandler<StatisticsChangedArgs> Changed;
public event PropertyChangedEventHandler PropertyChanged;
private void NotifyPropertyChanged( string propertyName )
{
// With no subscribers, no event args are built.
if( PropertyChanged == null )
return;
new PropertyChangedEventArgs( propertyName ).Raise( this, ref PropertyChanged );
}
private int _totalDeviceCount;
private int _totalCompletedDeviceCount;
private double _totalProgress;
private int _onlineDeviceCount;
private int _onlineCompletedDeviceCount;
private double _onlineProgress;
private List<IObjectBase> _onlineDevices;
private List<IObjectBase> _failedDevices;
}
}
