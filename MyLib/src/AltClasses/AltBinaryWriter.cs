using System.IO;
using System.Text;

namespace MyLib.AltClasses
{
	/// <summary>
	/// <see cref="BinaryWriter"/>, не закрывающий поток при освобождении.
	/// </summary>
	public class AltBinaryWriter : BinaryWriter
	{
		public AltBinaryWriter(Stream output, Encoding encoding)
			: base(output, encoding, true)
		{ }
	}
}
