/*
 * GetBytes allocates a buffer of the size Length reports and lets FillBytes fill it, so both must
 * agree on the size.
 */
namespace MyLib.SerialIO
{
	public abstract class BinaryPacket
	{
		protected internal abstract byte[] GetBytes();
	}

	public abstract class PacketBase : BinaryPacket
	{
		protected abstract int Length { get; }
		protected internal override byte[] GetBytes()
		{
			byte[] bytes = new byte[Length];
			FillBytes(bytes);
			return bytes;
		}
		protected abstract void FillBytes(byte[] bytes);
	}
}
