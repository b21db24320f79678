/*
 * Event data carrying one BinaryPacket, set at construction and exposed read-only.
 */
using System;

namespace MyLib.SerialIO
{
	public class ReceivedEventArgs : EventArgs
	{
		private BinaryPacket packet;
		public BinaryPacket Packet { get { return packet; } }

		public ReceivedEventArgs(BinaryPacket packet)
		{
			this.packet = packet;
		}
	}
}
