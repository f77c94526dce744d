/// <summary>
/// Личный аттрибут для столбцов 
/// определяет
/// название столбца в таблице
/// явдяется ли он первичным ключом
/// 
/// </summary>
using System;
namespace AddressSpaceStorage.DAL
{
    /// <summary>
    /// Declares no AttributeUsage, so any target may carry it once.
    /// </summary>
    public class MyColumnAttribute: Attribute
    {
        public string Name { get; set; }

        public bool IsPKey { get; set; }
    }
}
