/*
 * Read-only substation data that exposes its transformer cells as a sequence.
 */
using System.Collections.Generic;

namespace Grid.ModelObjects
{
	public interface ITransformerSubstationData
	{
		IEnumerable<ITransformerCell> Cells
		{
			get;
		}
	}
}
