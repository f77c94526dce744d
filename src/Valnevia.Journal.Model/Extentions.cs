/*
 * Marks every entity of a set for deletion by enumerating the set, which loads its rows; nothing
 * is deleted until the context saves.
 */
using System.Data.Entity;

namespace Valnevia.Journal.Model
{
    /// <summary>
    /// Расширения.
    /// </summary>
    public static class Extentions
    {
        /// <summary>
        /// Очистка.
        /// </summary>
        public static void SlowClear<T>(this DbSet<T> dbSet)
            where T : class
        {
            dbSet.RemoveRange(dbSet);
        }
    }
}
