/*
 * Delegate that returns a packet from bytes at startIndex and reports a length through out.
 */
using System.Collections.Generic;

namespace MyLib.SerialIO
{
	public delegate BinaryPacket BinaryPacketParser(IList<byte> bytes, int startIndex, out int length);
}
