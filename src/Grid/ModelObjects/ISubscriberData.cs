/*
 * Read-only data that exposes the contracts held by a subscriber.
 */
using System.Collections.Generic;

namespace Grid.ModelObjects
{
	public interface ISubscriberData
	{
		IEnumerable<IContract> Contracts
		{
			get;
		}
	}
}
