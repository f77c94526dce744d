using System.Collections.Generic;

namespace Grid
{
    /// <summary>
    /// Аргументы для конфигуратора Репозитария: Для описания правил генерации идентификаторов/ номерных признаков
    /// </summary>
    public struct RepoCreateArgs
    {
        /// <summary>
        /// These describe the number range handed out: MinNumber..MaxNumber, skipping UsedNumbers;
        /// UsedNumbers is a reference field and stays null when the struct is default-initialized.
        /// </summary>
        public int MinNumber;
        public int RemainNumbers;
        public IEnumerable<int> UsedNumbers;
        public int MaxNumber;

    }
}
