using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Valnevia.Journal.Model.Entity
{
	/// <summary>
	/// Приложение
	/// </summary>
	public class Product
	{
		/// <summary>
		/// Констуктор для EF
		/// </summary>
		public Product() { }

		/// <summary>
		/// Конструктор для создания объекта
		/// </summary>
		public Product(string name)
		{
			// ProductName must be present, unique and within 250 characters; violations surface
			// when the context saves, because this constructor stores the name as given.
			ProductName = name;
		}

		/// <summary>
		/// Идентификатор
		/// </summary>
		public int ProductId { get; set; }

		/// <summary>
		/// Наименование приложения
		/// </summary>
		[Required]
		[Index(IsUnique = true)]
		[MaxLength(250)]
		public string ProductName { get; set; }

		/// <summary>
		/// Навигационное свойство
		/// </summary>
		public virtual List<Record> Records { get; set; }
	}
}
