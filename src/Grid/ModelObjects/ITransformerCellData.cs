/*
 * Read-only cell data: one balance point plus all of its connection points.
 */
using System.Collections.Generic;

namespace Grid.ModelObjects
{
	public interface ITransformerCellData
	{
		IPointConnection BalancePoint
		{
			get;
		}

		IEnumerable<IPointConnection> ConnectionPoints
		{
			get;
		}
	}
}
