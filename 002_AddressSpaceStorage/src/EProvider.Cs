namespace AddressSpaceStorage
{
  public enum EProvider
  {
    Sql,
    SqlCe
  }
}
