/*
 * Read-only data for a connection point: the related agent, line, stage and contracts, plus a
 * balance flag and an address.
 */
using System.Collections.Generic;

namespace Grid.ModelObjects
{
	public interface IPointConnectionData
	{
		IObjectBase Agent
		{
			get;
		}

		IEnumerable<IObjectBase> Contracts
		{
			get;
		}

		IObjectBase CurrentContract
		{
			get;
		}

		IObjectBase Line
		{
			get;
		}

		IObjectBase Stage
		{
			get;
		}

		bool IsBalance
		{
			get;
		}

		string Address
		{
			get;
		}
	}
}
