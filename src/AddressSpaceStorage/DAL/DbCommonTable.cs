/*
 * Abstract base whose static Info always returns null.
 */
namespace AddressSpaceStorage.DAL
{
    public abstract class DbCommonTable
    {
        public static MyTableAttribute Info()
        {
            return null;
        }
    }
}
