namespace MyLib.SerialIO
{
	/// <summary>
	/// Returns true if the packet is the one the caller waits for.
	/// </summary>
	public delegate bool PacketFilter(BinaryPacket packet);
}
