namespace VELRENIA.Model.Messages
{
	/// <summary>
	/// Сообщение содержит информацию о запросе на разрешение записи в строку конфигурации.
	/// </summary>
	public class WriteConfigPermissionRequestMessage
	{
		/// <summary>
		/// Флаг, указывающий, дано ли разрешение на запись в строку конфигурации
		/// </summary>
		public bool Permitted { get; private set; }

		/// <summary>
		/// Permission is granted by default; any receiver can withdraw it by calling Deny, and it
		/// cannot be given back.
		/// </summary>
		public WriteConfigPermissionRequestMessage()
		{
			Permitted = true;
		}

		/// <summary>
		/// Запретить запись в строку конфигурации
		/// </summary>
		public void Deny()
		{
			Permitted = false;
		}
	}
}
