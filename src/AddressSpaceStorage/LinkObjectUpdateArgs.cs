using System;

namespace AddressSpaceStorage
{
    /// <summary>
    /// A change to one install period of a link, the one that starts at TimeInstall. Only the
    /// values given change; ChangeTimeUninstall sets NewTimeUninstall even when it is null.
    /// </summary>
    public class LinkObjectUpdateArgs
    {
        public int LinkId { get; set; }
        public DateTime TimeInstall { get; set; }
        public double? NewCoef { get; set; }
        public DateTime? NewTimeInstall { get; set; }
        public bool ChangeTimeUninstall { get; set; }
        public DateTime? NewTimeUninstall { get; set; }
    }
}
