namespace AddressSpaceStorage.DAL
{
  public interface IDalFactory
  {
    IDal GetDal();
    IOrmWrapper GetOrm();
  }
}
