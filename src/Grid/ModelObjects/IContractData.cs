/*
 * Read-only contract data that links a connection point and a subscriber, with planned times and
 * an optional actual end.
 */
using System;

namespace Grid.ModelObjects
{
	public interface IContractData
	{
		IPointConnection PointConnection
		{
			get;
		}

		ISubscriber Subscriber
		{
			get;
		}

		DateTime TimeBegin
		{
			get;
		}

		DateTime TimeEnd
		{
			get;
		}

		DateTime? TimeEndFact
		{
			get;
		}
	}
}
