using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Valnevia.Journal.Model.Entity
{
	/// <summary>
	/// Хост
	/// </summary>
	public class Host
	{
		/// <summary>
		/// Констуктор для EF
		/// </summary>
		public Host() { }

		/// <summary>
		/// Конструктор для создания объекта
		/// </summary>
		public Host(string name)
		{
			// HostName is required, unique and at most 250 characters, so a null, duplicate or
			// longer name is rejected when the context saves, not here in the constructor.
			HostName = name;
		}

		/// <summary>
		/// Идентификатор хоста
		/// </summary>
		public int HostId { get; set; }

		/// <summary>
		/// Наименование хоста
		/// </summary>
		[Required]
		[Index(IsUnique = true)]
		[MaxLength(250)]
		public string HostName { get; set; }

		/// <summary>
		/// Навигационое свойство
		/// </summary>
		public virtual List<Record> Records { get; set; }
	}
}
