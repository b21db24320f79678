/*
 * Delegate type that takes a method and its arguments as params.
 */
using System;

namespace MyLib.SerialIO
{
	public delegate void AsyncInvoker(Delegate method, params object[] args);
}
