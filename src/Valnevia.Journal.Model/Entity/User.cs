using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Valnevia.Journal.Model.Entity
{
	/// <summary>
	/// Пользователь
	/// </summary>
	public class User
	{
		/// <summary>
		/// Констуктор для EF
		/// </summary>
		public User() { }

		/// <summary>
		/// Конструктор для создания объекта
		/// </summary>
		public User(string name)
		{
			// UserName is required, unique and at most 250 characters; a record may have no user
			// at all, but a stored user must still have a distinct name.
			UserName = name;
		}

		/// <summary>
		/// Идентификатор
		/// </summary>
		public int UserId { get; set; }

		/// <summary>
		/// Наименование
		/// </summary>
		[Required]
		[Index(IsUnique = true)]
		[MaxLength(250)]
		public string UserName { get; set; }

		/// <summary>
		/// Навигационное свойство
		/// </summary>
		public virtual List<Record> Records { get; set; }
	}
}
