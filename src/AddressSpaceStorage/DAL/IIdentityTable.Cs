namespace AddressSpaceStorage.DAL
{
  public interface IIdentityTable
  {
    void SetId(int id);
  }
}
