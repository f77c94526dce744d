using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Valnevia.Journal.Model.Entity
{
	/// <summary>
	/// Параметр
	/// </summary>
	public class Parameter
	{
		/// <summary>
		/// Констуктор для EF
		/// </summary>
		public Parameter() { }

		/// <summary>
		/// Конструктор для создания объекта
		/// </summary>
		public Parameter(string parameterName)
		{
			// ParameterName allows up to 4000 characters, unlike the 250 of the other lookup
			// tables; it is still required and unique, and nothing is checked until save.
			ParameterName = parameterName;
		}

		/// <summary>
		/// Идентификатор
		/// </summary>
		public int ParameterId { get; set; }

		/// <summary>
		/// Наименование параметра
		/// </summary>
		[Required]
		[Index(IsUnique = true)]
		[MaxLength(4000)]
		public string ParameterName { get; set; }

		/// <summary>
		/// Навигационное свойство
		/// </summary>
		public virtual List<Record> Records { get; set; }
	}
}
