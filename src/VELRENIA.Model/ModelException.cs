/*
 * Exception whose only state is the message passed to the base Exception.
 */
using System;

namespace VELRENIA.Model
{
	public class ModelException : Exception
	{
		public ModelException(string message) : base(message) { }
	}
}
