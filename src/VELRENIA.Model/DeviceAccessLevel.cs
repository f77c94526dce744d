namespace VELRENIA.Model
{
    /// <summary>
    /// The numeric values are kept as they stand; 4 is skipped, so Expert is 5, not 4.
    /// </summary>
    public enum DeviceAccessLevel
    {
        Guest       = 0, //Низкий   
        User        = 1, //Пользователь
        Admin       = 2, //Супервайзер
        Manufacture = 3, //Сервис
        Expert      = 5, //Разработчик
    }
}
