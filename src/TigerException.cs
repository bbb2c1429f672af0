/*
 * Adds no members; constructors pass any message and inner exception straight to Exception.
 */
using System;

namespace Tiger.Common
{
	public class TigerException:Exception
	{
		public TigerException()
		{
		}

		public TigerException(string message) : base(message) { }

		public TigerException(string message, Exception innerException) : base(message, innerException) { }
	}
}
