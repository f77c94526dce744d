/*
 * Disposable contract exposing settable Locker and AddressSpace plus two parameterless methods.
 */
using System;
using Grid;

namespace TalriVex
{
    public interface IActionProperty : IDisposable
    {
        LockerClients Locker { get; set; }
        IAddressSpaceCommon AddressSpace { get; set; }
        void RefreshEnumForSettingsReserveChannel();
        bool RunBeforeChange();
    }
}
