using System;
using System.Collections.Generic;

namespace Grid.ModelObjects
{
	/// <summary>
	/// Read-only view of a grid scheme and its change state.
	/// </summary>
	public interface IGridSchemeData
	{
		IEnumerable<IObjectBase> SchemeItems
		{
			get;
		}

		IEnumerable<IObjectBase> Substantions
		{
			get;
		}

		/// <summary>
		/// Time of the most recent change to the scheme.
		/// </summary>
		DateTime LastChange
		{
			get;
		}

		SchemeObjectsIterator Iterator
		{
			get;
		}

		/// <summary>
		/// Tells whether the collection walked by Iterator has changed.
		/// </summary>
		bool IteratedCollectionChanged
		{
			get;
		}

		/// <summary>
		/// Xml схемы созданной пользователем. Если есть данное свойство то остальным можно пренебречь 
		/// это новый формат данных описывающий схему 
		/// </summary>
		string XmlScheme
		{
			get;
			set;
		}
	}
}
