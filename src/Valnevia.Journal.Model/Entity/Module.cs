using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Valnevia.Journal.Model.Entity
{
	/// <summary>
	/// Модуль
	/// </summary>
	public class Module
	{
		/// <summary>
		/// Констуктор для EF
		/// </summary>
		public Module() { }

		/// <summary>
		/// Конструктор для создания объекта
		/// </summary>
		public Module(string name)
		{
			// ModuleName is required, unique and limited to 250 characters; a null, repeated or
			// overlong name fails only at save time, since this constructor does no checks.
			ModuleName = name;
		}

		/// <summary>
		/// Идентификатор
		/// </summary>
		public int ModuleId { get; set; }
		/// <summary>
		/// Наименование модуля
		/// </summary>
		[Required]
		[Index(IsUnique = true)]
		[MaxLength(250)]
		public string ModuleName { get; set; }

		/// <summary>
		/// Навигационное свойство
		/// </summary>
		public virtual List<Record> Records { get; set; }
	}
}
