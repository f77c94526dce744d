/// <summary>
/// Личный аттрибут для таблиц
/// определяет имя таблицы в бд (когда тут нет и таблица автогенерирует с названием как класса) 
/// и  позволяет определить столбец идентити таблицы для автоинкремента индекса
/// 
/// используется особенно для вставки
/// </summary>

using System;
namespace AddressSpaceStorage.DAL
{
    /// <summary>
    /// Without AttributeUsage it applies to any target, once, and is inherited by subclasses.
    /// </summary>
    public class MyTableAttribute: Attribute
    {
        public string TableName { get; set; }

        public string IdentColumn { get; set; }
    }
}
