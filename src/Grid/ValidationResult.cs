/*
 * Valid is 0, the default; the other four values name ways of failing.
 */
namespace Grid
{
  public enum ValidationResult
  {
    Valid, 
    Invalid,
    OutOfRange, 
    TooLong,
    TooShort
  }
}
