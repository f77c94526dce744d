using System;

namespace Grid
{
  /// <summary>
  /// Values mirror the COM VARIANT type codes in the trailing comments, so they can be cast to and
  /// from those codes directly.
  /// </summary>
  public enum PropertyValueType
  {
    // integral
    I2 = 2,                   // VT_I2  (int16)
    I4 = 3,                   // VT_I4  (int32)
    R4 = 4,                   // VT_R4  (float)
    R8 = 5,                   // VT_R8  (double)
    Currency = 6,             // VT_CY  
    Date = 7,                 // VT_DATE
    String = 8,               // VT_BSTR
    Bool = 11,                // VT_BOOL
    I1 = 16,                  // VT_I1
    UI1 = 17,                 // VT_UI1
    UI2 = 18,                 // VT_UI2
    UI4 = 19,                 // VT_UI4 
    /// <summary>
    /// 8209 is VT_ARRAY (0x2000) combined with VT_UI1 (17), that is an array of unsigned bytes, not
    /// a bare VT_ARRAY.
    /// </summary>
    Array = 8209,          // VT_ARRAY
    // not VARIANT codes: the kind of a virtual property definition
    DEVICE_VIRTUAL = 100000,
    simple = 100001
  };
}
