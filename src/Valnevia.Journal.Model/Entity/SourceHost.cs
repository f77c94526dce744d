using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Valnevia.Journal.Model.Entity
{
	/// <summary>
	/// Хост источник
	/// </summary>
	public class SourceHost
	{
		/// <summary>
		/// Констуктор для EF
		/// </summary>
		public SourceHost() { }

		/// <summary>
		/// Конструктор для создания объекта
		/// </summary>
		/// <param name="hostName">Имя хоста источника</param>
		public SourceHost(string hostName)
		{
			// SourceHostName is required, unique and capped at 250 characters, kept apart from
			// Host names; a null, duplicate or overlong name fails at save, not here.
			SourceHostName = hostName;
		}

		/// <summary>
		/// Идентификатор
		/// </summary>
		public int SourceHostId { get; set; }

		/// <summary>
		/// Наименование хоста источника
		/// </summary>
		[Required]
		[Index(IsUnique = true)]
		[MaxLength(250)]
		public string SourceHostName { get; set; }

		/// <summary>
		/// Навигационное свойство
		/// </summary>
		public virtual List<Record> Records { get; set; }
	}
}
