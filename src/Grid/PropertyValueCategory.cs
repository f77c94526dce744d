using System;

namespace Grid
{
    public enum PropertyValueCategory
    {
        SignedInteger = 3,
        Float = 5,
        DateTime = 7,
        String = 8,
        Array = 9,
        Flag = 11,
        Date = 12,
        Time = 13,
        UnsignedInteger = 19,
        WinFolderPath = 21,
        WinFilePath = 22,
        QnxFolderPath = 23,
        QnxFilePath = 24,
        GridBitMask = 31,
        GridStrBitMask = 30,
        Password = 50,
        FormulaCalculate = 100,
        /// <summary>
        /// undefined is 0, the default of any unset value of this enum; INDEFINED is the same value
        /// under a second name.
        /// </summary>
        undefined = 0,
        INDEFINED = undefined
    }
}
