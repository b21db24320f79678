/*
 * Converts device configuration records to and from a fixed binary layout. ConfigPart provides
 * Stream and byte-array entry points that wrap the data in reader or writer objects using UTF-16
 * text encoding, then hand off to the virtual ReadFrom/WriteTo overloads. Each subclass overrides
 * those overloads with its own field order. RmsConverterConfigPage writes its scalar fields,
 * fixed-size text and coefficient arrays, then every slot of its four nested settings collections,
 * so the nested records follow the page header in the byte stream. ReadFrom must consume exactly
 * what WriteTo produces, padding bytes included, or every later field shifts.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace LanvaDor.Common {
	/// <summary>
	/// Base record whose virtual members do nothing and report a length of zero. Subclasses
	/// override all four to define their layout, and the non-virtual Stream and byte-array helpers
	/// below route through those overrides.
	/// </summary>
	public class ConfigPart {
		public virtual int Length {
			get { return 0; }
		}

		public virtual void SetDefaults() {}

		public virtual void ReadFrom(BinaryReader reader) {}

		public virtual void WriteTo(BinaryWriter writer) {}

		/// <summary>
		/// The reader leaves the stream passed in open, so callers may go on using it.
		/// </summary>
		public void ReadFrom(Stream stream) {
			// Encoding.Unicode decides how char-array fields such as UnitText are decoded, so it
			// must match the encoding used in WriteTo(Stream).
			using (MyLib.AltClasses.AltBinaryReader reader = new MyLib.AltClasses.AltBinaryReader(stream, System.Text.Encoding.Unicode)) {
				ReadFrom(reader);
			}
		}

		public void WriteTo(Stream stream) {
			// Uses the same encoding as ReadFrom(Stream), so char fields written here decode
			// identically on read-back.
			using (MyLib.AltClasses.AltBinaryWriter writer = new MyLib.AltClasses.AltBinaryWriter(stream, System.Text.Encoding.Unicode)) {
				WriteTo(writer);
			}
		}

		/// <summary>
		/// Length is only the buffer's initial capacity. A subclass that reports 0 still works
		/// because the stream grows as WriteTo writes, and ToArray returns just the bytes written.
		/// </summary>
		public byte[] GetBytes() {
			using (MemoryStream ms = new MemoryStream(Length)) {
				WriteTo(ms);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Reads one record from bytes[index] through bytes[index + count - 1] over a read-only
		/// stream. A record longer than count makes the reader hit end of stream rather than read
		/// beyond the slice.
		/// </summary>
		public void SetBytes(byte[] bytes, int index, int count) {
			using (MemoryStream ms = new MemoryStream(bytes, index, count, false)) {
				ReadFrom(ms);
			}
		}
	}
}

namespace LanvaDor.RmsConverter {
	/// <summary>
	/// One configuration page: scalar header fields followed by the four nested settings arrays. A
	/// new instance holds zeroed values until SetDefaults or ReadFrom fills it.
	/// </summary>
	public class RmsConverterConfigPage : LanvaDor.Common.ConfigPart {
		/// <summary>
		/// These sizes fix how many chars, floats and nested records are always serialized,
		/// independent of the matching Count and Len properties.
		/// </summary>
		public const int UnitTextMaxLength = 10;
		public const int ScaledUnitTextMaxLength = 10;
		public const int FreqNormalizationCoeffsMaxLength = 4;
		public const int RmsNormalizationCoeffsMaxLength = 6;
		public const int SerialIOMaxCount = 2;
		public const int AnalogOutsMaxCount = 2;
		public const int DiscreteOutsMaxCount = 2;
		public const int DigitalOutsMaxCount = 2;

		/// <summary>
		/// Stored and serialized as a plain byte. ReadFrom and WriteTo still process all
		/// SerialIOMaxCount entries, whatever value this or the other two counts hold.
		/// </summary>
		public byte SerialIOCount { get; set; }

		public byte AnalogOutsCount { get; set; }

		public byte DiscreteOutsCount { get; set; }

		public byte PowerId { get; set; }

		public sbyte NominalInputValueExp { get; set; }

		public float NominalInputValue { get; set; }

		/// <summary>
		/// The private setter keeps the array itself fixed at UnitTextMaxLength chars. Its contents
		/// are overwritten in place by ReadFrom and cleared by SetDefaults.
		/// </summary>
		public char[] UnitText { get; private set; }

		public ushort Flags { get; set; }

		public ushort PassNumber { get; set; }

		public byte ScaleType { get; set; }

		public byte FreqDotPosition { get; set; }

		public byte RmsDotPosition { get; set; }

		public byte DisplayUpdateTime { get; set; }

		public ushort DisplayFreqHisteresis { get; set; }

		public ushort DisplayRmsHisteresis { get; set; }

		public ushort DisplayRmsHighFactor { get; set; }

		public ushort DisplayRmsLowFactor { get; set; }

		public byte DisplayBrightness { get; set; }

		public byte DisplayFlashOnTime { get; set; }

		public byte DisplayFlashOffTime { get; set; }

		public byte RsLedOnHysteresisTime { get; set; }

		public byte RsLedOffHysteresisTime { get; set; }

		public sbyte NominalOutputValueExp { get; set; }

		public float NominalOutputMinValue { get; set; }

		public float NominalOutputMaxValue { get; set; }

		public char[] ScaledUnitText { get; private set; }

		public int ZeroOffset { get; set; }

		public byte AveragingTime { get; set; }

		public sbyte FreqNormalizationPreshift { get; set; }

		public sbyte RmsNormalizationPreshift { get; set; }

		/// <summary>
		/// Like the counts above, both lengths are only stored. All
		/// FreqNormalizationCoeffsMaxLength and RmsNormalizationCoeffsMaxLength floats are written
		/// and read regardless.
		/// </summary>
		public byte FreqNormalizationCoeffsLen { get; set; }

		public byte RmsNormalizationCoeffsLen { get; set; }

		public float[] FreqNormalizationCoeffs { get; private set; }

		public float[] RmsNormalizationCoeffs { get; private set; }

		public ReadOnlyCollection<SerialIOSettings> SerialIO { get; private set; }

		public ReadOnlyCollection<AnalogOutSettings> AnalogOuts { get; private set; }

		public ReadOnlyCollection<DiscreteOutSettings> DiscreteOuts { get; private set; }

		public ReadOnlyCollection<DigitalOutSettings> DigitalOuts { get; private set; }

		/// <summary>
		/// Shared by all instances, with -1 meaning not yet measured. The first Length call on any
		/// instance serializes that instance once, and later calls reuse the stored size.
		/// </summary>
		private static volatile int cachedLength = -1;

		/// <summary>
		/// Measures the size by actually writing the page, so it stays consistent with WriteTo
		/// without hand-counted offsets. Two threads racing here each serialize and store a result,
		/// and volatile makes the stored int visible across threads. Caching is only valid because
		/// every array and collection has a constructor-fixed length, so the byte count does not
		/// vary with field values.
		/// </summary>
		public override int Length {
			get {
				int res = cachedLength;
				if (res == -1) {
					MemoryStream ms = new MemoryStream();
					WriteTo(ms);
					res = (int)ms.Length;
					cachedLength = res;
					ms.Close();
				}
				return res;
			}
		}

		/// <summary>
		/// Allocates every fixed-size array and nested record once. Array.AsReadOnly returns a view
		/// over the array, so filling the array after wrapping still populates SerialIO and the
		/// others. Only the slots are fixed: each nested object stays mutable through its
		/// properties.
		/// </summary>
		public RmsConverterConfigPage() {
			UnitText = new char[UnitTextMaxLength];
			ScaledUnitText = new char[ScaledUnitTextMaxLength];
			FreqNormalizationCoeffs = new float[FreqNormalizationCoeffsMaxLength];
			RmsNormalizationCoeffs = new float[RmsNormalizationCoeffsMaxLength];
			SerialIOSettings[] serialArr = new SerialIOSettings[SerialIOMaxCount];
			SerialIO = Array.AsReadOnly(serialArr);
			for (int i = 0; i < serialArr.Length; i++)
				serialArr[i] = new SerialIOSettings();
			AnalogOutSettings[] analogArr = new AnalogOutSettings[AnalogOutsMaxCount];
			AnalogOuts = Array.AsReadOnly(analogArr);
			for (int i = 0; i < analogArr.Length; i++)
				analogArr[i] = new AnalogOutSettings();
			DiscreteOutSettings[] discArr = new DiscreteOutSettings[DiscreteOutsMaxCount];
			DiscreteOuts = Array.AsReadOnly(discArr);
			for (int i = 0; i < discArr.Length; i++)
				discArr[i] = new DiscreteOutSettings();
			DigitalOutSettings[] digArr = new DigitalOutSettings[DigitalOutsMaxCount];
			DigitalOuts = Array.AsReadOnly(digArr);
			for (int i = 0; i < digArr.Length; i++)
				digArr[i] = new DigitalOutSettings();
		}

		/// <summary>
		/// Resets every field, nested records included. Text and coefficient arrays are cleared to
		/// zero in place rather than replaced.
		/// </summary>
		public override void SetDefaults() {
			SerialIOCount = 1;
			AnalogOutsCount = 0;
			DiscreteOutsCount = 0;
			PowerId = 0;

			NominalInputValueExp = 0;
			NominalInputValue = 100f;
			Array.Clear(UnitText, 0, UnitTextMaxLength);
			Flags = 1;
			PassNumber = 0;

			ScaleType = 2;
			FreqDotPosition = 2;
			RmsDotPosition = 1;
			DisplayUpdateTime = 10;
			DisplayFreqHisteresis = 0;
			DisplayRmsHisteresis = 0;
			// Both factors are fractions scaled by 32768: 32768 * 0.4 = 13107.2, which rounds to
			// 13107, and 32768 * 0.04 = 1310.72, which rounds to 1311.
			DisplayRmsHighFactor = (ushort)Math.Round(32768 * 0.4f);
			DisplayRmsLowFactor = (ushort)Math.Round(32768 * 0.04f);
			DisplayBrightness = 255;
			DisplayFlashOnTime = 30;
			DisplayFlashOffTime = 20;
			RsLedOnHysteresisTime = 10;
			RsLedOffHysteresisTime = 10;

			NominalOutputValueExp = 0;
			NominalOutputMinValue = 0;
			NominalOutputMaxValue = 100f;
			Array.Clear(ScaledUnitText, 0, ScaledUnitTextMaxLength);
			ZeroOffset = 0;
			AveragingTime = 10;

			FreqNormalizationPreshift = 0;
			RmsNormalizationPreshift = 0;
			FreqNormalizationCoeffsLen = 2;
			RmsNormalizationCoeffsLen = 2;
			Array.Clear(FreqNormalizationCoeffs, 0, FreqNormalizationCoeffsMaxLength);
			Array.Clear(RmsNormalizationCoeffs, 0, RmsNormalizationCoeffsMaxLength);

			foreach (SerialIOSettings entry in SerialIO)
				entry.SetDefaults();
			foreach (AnalogOutSettings entry in AnalogOuts)
				entry.SetDefaults();
			foreach (DiscreteOutSettings entry in DiscreteOuts)
				entry.SetDefaults();
			foreach (DigitalOutSettings entry in DigitalOuts)
				entry.SetDefaults();
		}

		/// <summary>
		/// Mirrors WriteTo field by field. Each Seek skips a padding run that the writer fills with
		/// 0xFF, without checking its value, and so needs a seekable stream such as the
		/// MemoryStream in SetBytes.
		/// </summary>
		public override void ReadFrom(BinaryReader reader) {
			SerialIOCount = reader.ReadByte();
			AnalogOutsCount = reader.ReadByte();
			DiscreteOutsCount = reader.ReadByte();
			PowerId = reader.ReadByte();
			// Skips three padding bytes. With the four count bytes, this puts the sbyte at offset
			// 7 and NominalInputValue at offset 8.
			reader.BaseStream.Seek(3, SeekOrigin.Current);

			NominalInputValueExp = reader.ReadSByte();
			NominalInputValue = reader.ReadSingle();
			// Fills the existing array with up to UnitTextMaxLength chars, decoded with the
			// reader's encoding.
			reader.Read(UnitText, 0, UnitText.Length);
			Flags = reader.ReadUInt16();
			PassNumber = reader.ReadUInt16();

			ScaleType = reader.ReadByte();
			FreqDotPosition = reader.ReadByte();
			RmsDotPosition = reader.ReadByte();
			DisplayUpdateTime = reader.ReadByte();
			DisplayFreqHisteresis = reader.ReadUInt16();
			DisplayRmsHisteresis = reader.ReadUInt16();
			DisplayRmsHighFactor = reader.ReadUInt16();
			DisplayRmsLowFactor= reader.ReadUInt16();
			DisplayBrightness = reader.ReadByte();
			DisplayFlashOnTime = reader.ReadByte();
			DisplayFlashOffTime = reader.ReadByte();
			RsLedOnHysteresisTime = reader.ReadByte();
			RsLedOffHysteresisTime = reader.ReadByte();
			// Two padding bytes after the five single-byte display fields, matching the 0xFFFF
			// ushort written by WriteTo.
			reader.BaseStream.Seek(2, SeekOrigin.Current);

			NominalOutputValueExp = reader.ReadSByte();
			NominalOutputMinValue = reader.ReadSingle();
			NominalOutputMaxValue = reader.ReadSingle();
			reader.Read(ScaledUnitText, 0, ScaledUnitText.Length);
			ZeroOffset = reader.ReadInt32();
			AveragingTime = reader.ReadByte();
			// Three padding bytes after AveragingTime, matching the 0xFF byte plus 0xFFFF ushort
			// in WriteTo.
			reader.BaseStream.Seek(3, SeekOrigin.Current);

			FreqNormalizationPreshift = reader.ReadSByte();
			RmsNormalizationPreshift = reader.ReadSByte();
			FreqNormalizationCoeffsLen = reader.ReadByte();
			RmsNormalizationCoeffsLen = reader.ReadByte();
			// Always reads the full arrays; the Len bytes read just above do not limit how many
			// floats are consumed.
			for (int i = 0; i < FreqNormalizationCoeffsMaxLength; i++)
				FreqNormalizationCoeffs[i] = reader.ReadSingle();
			for (int i = 0; i < RmsNormalizationCoeffsMaxLength; i++)
				RmsNormalizationCoeffs[i] = reader.ReadSingle();

			// Nested records come in the same order WriteTo uses: serial, analog, discrete,
			// digital, with every slot of each.
			foreach (SerialIOSettings entry in SerialIO)
				entry.ReadFrom(reader);
			foreach (AnalogOutSettings entry in AnalogOuts)
				entry.ReadFrom(reader);
			foreach (DiscreteOutSettings entry in DiscreteOuts)
				entry.ReadFrom(reader);
			foreach (DigitalOutSettings entry in DigitalOuts)
				entry.ReadFrom(reader);
		}

		/// <summary>
		/// Emits fields in the exact order ReadFrom consumes them, writing padding as 0xFF. Any
		/// added, removed or reordered write changes the layout in both directions, must be matched
		/// in ReadFrom, and for nested types must also be reflected in their hand-counted Length.
		/// </summary>
		public override void WriteTo(BinaryWriter writer) {
			writer.Write(SerialIOCount);
			writer.Write(AnalogOutsCount);
			writer.Write(DiscreteOutsCount);
			writer.Write(PowerId);
			// A ushort plus a byte produce the three padding bytes that ReadFrom skips.
			writer.Write((ushort)0xFFFF);
			writer.Write((byte)0xFF);

			writer.Write(NominalInputValueExp);
			writer.Write(NominalInputValue);
			// Writes all UnitTextMaxLength chars, trailing zero chars included, through the
			// writer's encoding.
			writer.Write(UnitText);
			writer.Write(Flags);
			writer.Write(PassNumber);

			writer.Write(ScaleType);
			writer.Write(FreqDotPosition);
			writer.Write(RmsDotPosition);
			writer.Write(DisplayUpdateTime);
			writer.Write(DisplayFreqHisteresis);
			writer.Write(DisplayRmsHisteresis);
			writer.Write(DisplayRmsHighFactor);
			writer.Write(DisplayRmsLowFactor);
			writer.Write(DisplayBrightness);
			writer.Write(DisplayFlashOnTime);
			writer.Write(DisplayFlashOffTime);
			writer.Write(RsLedOnHysteresisTime);
			writer.Write(RsLedOffHysteresisTime);
			writer.Write((ushort)0xFFFF);

			writer.Write(NominalOutputValueExp);
			writer.Write(NominalOutputMinValue);
			writer.Write(NominalOutputMaxValue);
			writer.Write(ScaledUnitText);
			writer.Write(ZeroOffset);
			writer.Write(AveragingTime);
			writer.Write((byte)0xFF);
			writer.Write((ushort)0xFFFF);

			writer.Write(FreqNormalizationPreshift);
			writer.Write(RmsNormalizationPreshift);
			writer.Write(FreqNormalizationCoeffsLen);
			writer.Write(RmsNormalizationCoeffsLen);
			// Every coefficient slot is written, even past FreqNormalizationCoeffsLen, which keeps
			// the page size constant.
			foreach (float coeff in FreqNormalizationCoeffs) {
				writer.Write(coeff);
			}
			foreach (float coeff in RmsNormalizationCoeffs) {
				writer.Write(coeff);
			}

			foreach (SerialIOSettings entry in SerialIO)
				entry.WriteTo(writer);
			foreach (AnalogOutSettings entry in AnalogOuts)
				entry.WriteTo(writer);
			foreach (DiscreteOutSettings entry in DiscreteOuts)
				entry.WriteTo(writer);
			foreach (DigitalOutSettings entry in DigitalOuts)
				entry.WriteTo(writer);
		}

		/// <summary>
		/// Fixed 8-byte record: a 4-byte Baudrate, three single bytes and one 0xFF pad byte. Length
		/// is hand-counted and must change along with WriteTo.
		/// </summary>
		public class SerialIOSettings : LanvaDor.Common.ConfigPart {
			public uint Baudrate { get; set; }

			public byte ParityStopBits { get; set; }

			public byte Address { get; set; }

			public byte AdditionalWaitTime { get; set; }

			public override int Length {
				get { return 8; }
			}

			public override void SetDefaults() {
				Baudrate = 9600;
				ParityStopBits = 3;
				Address = 1;
				AdditionalWaitTime = 0;
			}

			public override  void ReadFrom(BinaryReader reader) {
				Baudrate = reader.ReadUInt32();
				ParityStopBits = reader.ReadByte();
				Address = reader.ReadByte();
				AdditionalWaitTime = reader.ReadByte();
				reader.BaseStream.Seek(1, SeekOrigin.Current);
			}

			public override  void WriteTo(BinaryWriter writer) {
				writer.Write(Baudrate);
				writer.Write(ParityStopBits);
				writer.Write(Address);
				writer.Write(AdditionalWaitTime);
				writer.Write((byte)0xFF);
			}
		}


		/// <summary>
		/// 28-byte record. Two single bytes and two pad bytes place InputMinFactor at offset 4,
		/// followed by 4 + 4 + 2 * 4 + 4 + 4 bytes.
		/// </summary>
		public class AnalogOutSettings : LanvaDor.Common.ConfigPart {
			public byte Flags { get; set; }

			public byte ValueId { get; set; }

			public uint InputMinFactor { get; set; }

			public uint InputMaxFactor { get; set; }

			public short OutputMinValue { get; set; }

			public short OutputMaxValue { get; set; }

			public short NominalMinValue { get; set; }

			public short NominalMaxValue { get; set; }

			public uint MinFillFactor { get; set; }

			public uint MaxFillFactor { get; set; }

			public override int Length {
				get { return 28; }
			}

			public override void SetDefaults() {
				Flags = 0;
				ValueId = 2;
				InputMinFactor = 0;
				// 2147483648 is 2^31; MaxFillFactor below is uint's maximum value.
				InputMaxFactor = 2147483648;
				OutputMinValue = 0;
				OutputMaxValue = 5;
				NominalMinValue = 0;
				NominalMaxValue = 5;
				MinFillFactor = 0;
				MaxFillFactor = 0xFFFFFFFF;
			}

			public override void ReadFrom(BinaryReader reader) {
				Flags = reader.ReadByte();
				ValueId = reader.ReadByte();
				reader.BaseStream.Seek(2, SeekOrigin.Current);
				InputMinFactor = reader.ReadUInt32();
				InputMaxFactor = reader.ReadUInt32();
				OutputMinValue = reader.ReadInt16();
				OutputMaxValue = reader.ReadInt16();
				NominalMinValue = reader.ReadInt16();
				NominalMaxValue = reader.ReadInt16();
				MinFillFactor= reader.ReadUInt32();
				MaxFillFactor = reader.ReadUInt32();
			}

			public override void WriteTo(BinaryWriter writer) {
				writer.Write(Flags);
				writer.Write(ValueId);
				writer.Write((ushort)0xFFFF);
				writer.Write(InputMinFactor);
				writer.Write(InputMaxFactor);
				writer.Write(OutputMinValue);
				writer.Write(OutputMaxValue);
				writer.Write(NominalMinValue);
				writer.Write(NominalMaxValue);
				writer.Write(MinFillFactor);
				writer.Write(MaxFillFactor);
			}
		}

		/// <summary>
		/// 12-byte record with no padding: two single bytes followed by five ushorts.
		/// </summary>
		public class DiscreteOutSettings : LanvaDor.Common.ConfigPart {
			public byte Flags { get; set; }

			public byte ValueId { get; set; }

			public ushort Level { get; set; }

			public ushort RangeDelta { get; set; }

			public ushort Hysteresis { get; set; }

			public ushort OnTimeHysteresis { get; set; }

			public ushort OffTimeHysteresis { get; set; }

			public override int Length {
				get { return 12; }
			}

			public override void SetDefaults() {
				Flags = 0;
				ValueId = 2;
				Level = 32768;
				RangeDelta = 0;
				// 32768 * 0.002 = 65.536, which rounds to 66.
				Hysteresis = (ushort)Math.Round(32768 * 0.002f);
				OnTimeHysteresis = 1000;
				OffTimeHysteresis = 1000;
			}

			public override void ReadFrom(BinaryReader reader) {
				Flags = reader.ReadByte();
				ValueId = reader.ReadByte();
				Level = reader.ReadUInt16();
				RangeDelta = reader.ReadUInt16();
				Hysteresis = reader.ReadUInt16();
				OnTimeHysteresis = reader.ReadUInt16();
				OffTimeHysteresis = reader.ReadUInt16();
			}

			public override void WriteTo(BinaryWriter writer) {
				writer.Write(Flags);
				writer.Write(ValueId);
				writer.Write(Level);
				writer.Write(RangeDelta);
				writer.Write(Hysteresis);
				writer.Write(OnTimeHysteresis);
				writer.Write(OffTimeHysteresis);
			}
		}

		/// <summary>
		/// 12-byte record. The pad byte at offset 2 places DestRegAddress at offset 8, and a
		/// trailing pad byte brings the size to 12.
		/// </summary>
		public class DigitalOutSettings : LanvaDor.Common.ConfigPart {
			public byte ValueId { get; set; }

			public byte Preset { get; set; }

			public byte ScaleType { get; set; }

			public sbyte Exponent { get; set; }

			public byte Format { get; set; }

			public byte OutPortIndex { get; set; }

			public byte DestDevAddress { get; set; }

			public ushort DestRegAddress { get; set; }

			public byte PeriodTime { get; set; }

			public override int Length {
				get { return 12; }
			}

			public override void SetDefaults() {
				ValueId = 2;
				Preset = 0;
				ScaleType = 2;
				Exponent = 0;
				Format = 16;
				OutPortIndex = 0;
				DestDevAddress = 2;
				DestRegAddress = 0;
				PeriodTime = 10;
			}

			public override void ReadFrom(BinaryReader reader) {
				ValueId = reader.ReadByte();
				Preset = reader.ReadByte();
				reader.BaseStream.Seek(1, SeekOrigin.Current);
				ScaleType = reader.ReadByte();
				Exponent = reader.ReadSByte();
				Format = reader.ReadByte();
				OutPortIndex = reader.ReadByte();
				DestDevAddress = reader.ReadByte();
				DestRegAddress = reader.ReadUInt16();
				PeriodTime = reader.ReadByte();
				reader.BaseStream.Seek(1, SeekOrigin.Current);
			}

			public override void WriteTo(BinaryWriter writer) {
				writer.Write(ValueId);
				writer.Write(Preset);
				writer.Write((byte)0xFF);
				writer.Write(ScaleType);
				writer.Write(Exponent);
				writer.Write(Format);
				writer.Write(OutPortIndex);
				writer.Write(DestDevAddress);
				writer.Write(DestRegAddress);
				writer.Write(PeriodTime);
				writer.Write((byte)0xFF);
			}

		}
	}
}
