/*
 * Flag set for a read-all pass. AllDeviceProperties is 0, and BaseDescription (7) sets bits 1, 2
 * and 4, so it covers Config and Template.
 */
using System;

namespace VELRENIA.Model.Commands
{
    [Flags]
    public enum ReadAllPropertiesMode
    {
        AllDeviceProperties,
        Config                  = 1,
        Template                = 2,
        BaseDescription         = 7,
        SkipNotForGet           = 8,
        SkipGood                = 16,
        SkipLastKnown           = 32,
        OnlyUncertain           = 64
    }
}
