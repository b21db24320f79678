using System.IO;
using System.Text;

namespace MyLib.AltClasses
{
	/// <summary>
	/// <see cref="BinaryReader"/>, не закрывающий поток при освобождении.
	/// </summary>
	public class AltBinaryReader : BinaryReader
	{
		public AltBinaryReader(Stream input, Encoding encoding)
			: base(input, encoding, true)
		{ }
	}
}
