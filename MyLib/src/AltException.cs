/*
 * Exception type that adds nothing beyond the three standard Exception constructors.
 */
using System;

namespace MyLib
{
	public class AltException : Exception
	{
		public AltException() { }
		public AltException(string message) : base(message) { }
		public AltException(string message, Exception innerException) : base(message, innerException) { }
	}
}
