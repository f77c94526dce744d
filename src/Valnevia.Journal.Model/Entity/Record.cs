using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Valnevia.Journal.Model.Entity
{
	/// <summary>
	/// Запись
	/// </summary>
	public class Record
	{
		/// <summary>
		/// Констуктор для EF
		/// </summary>
		public Record() { }

		/// <summary>
		/// Конструктор для создания записи
		/// </summary>
		/// <param name="product">Приложение</param>
		/// <param name="module">Модуль</param>
		/// <param name="host">Хост</param>
		/// <param name="sourceHost">Хост источник</param>
		/// <param name="user">Пользователь</param>
		/// <param name="parameter">Параметр</param>
		/// <param name="record">Лог</param>
		public Record(Product product, Module module, Host host, SourceHost sourceHost, User user, Parameter parameter, Journal.Record record)
		{
			// Product, Module, Host and SourceHost are required, while User and Parameter may be
			// null; passing existing tracked lookup entities avoids inserting duplicate names that
			// the unique indexes would reject.
			Product = product;
			Module = module;
			Host = host;
			SourceHost = sourceHost;
			User = user;
			Parameter = parameter;
			// The level is stored as its integer value, so renumbering Code members would change
			// the meaning of rows already saved.
			Code = (int)record.Code;
			Timestamp = record.Timestamp;
			ExtendedData = record.ExtendedData;
			// EncodeValue returns the value as a string and reports its type through the out
			// parameter; both are stored together so the string can later be read back according
			// to that type.
			TypeOfValue type;
			Value = record.EncodeValue(out type);
			// The type is stored as an integer for the same reason as Code; GetTypeOfValue casts
			// it back.
			TypeOfValue = (int)type;
		}

		/// <summary>
		/// Получить уровень журналирования
		/// </summary>
		public Code GetCode()
		{
			// A stored number with no matching Code member still casts without error and gives an
			// unnamed enum value.
			return (Code)Code;
		}

		/// <summary>
		/// Получить тип переменной
		/// </summary>
		public Valnevia.Journal.TypeOfValue GetTypeOfValue()
		{
			// The cast is unchecked, so an integer that matches no TypeOfValue member comes back
			// as an unnamed value instead of throwing.
			return (Valnevia.Journal.TypeOfValue)TypeOfValue;
		}

		/// <summary>
		/// Идентификатор
		/// </summary>
		public int RecordId { get; set; }

		/// <summary>
		/// Приложение
		/// </summary>
		[Required]
		public virtual Product Product { get; set; }

		/// <summary>
		/// Модуль
		/// </summary>
		[Required]
		public virtual Module Module { get; set; }

		/// <summary>
		/// Хост
		/// </summary>
		[Required]
		public virtual Host Host { get; set; }

		/// <summary>
		/// Хост источник
		/// </summary>
		[Required]
		public virtual SourceHost SourceHost { get; set; }

		/// <summary>
		/// Пользователь
		/// </summary>
		public virtual User User { get; set; }

		/// <summary>
		/// Параметр
		/// </summary>
		public virtual Parameter Parameter { get; set; }

		/// <summary>
		/// Значение
		/// </summary>
		public string Value { get; set; }

		/// <summary>
		/// Предыдущее значение
		/// </summary>
		public string PreviousValue { get; set; }

		/// <summary>
		/// Тип переменной
		/// </summary>
		public int TypeOfValue { get; set; }

		/// <summary>
		/// Уровень журналирования
		/// </summary>
		[Index(IsUnique = false)]
		public int Code { get; set; }

		/// <summary>
		/// Временная метка
		/// </summary>
		[Index(IsUnique = false)]
		public System.DateTimeOffset Timestamp { get; set; }

		/// <summary>
		/// Расширенные данные
		/// </summary>
		public byte[] ExtendedData { get; set; }

		/// <summary>
		/// Комментарий
		/// </summary>
		public string Comment { get; set; }

		/// <summary>
		/// Замечание по записи
		/// </summary>
		public bool Ack { get; set; }

		/// <summary>
		/// Дата замечния по записи
		/// </summary>
		public System.DateTimeOffset AckTime { get; set; }
	}
}
