/*
 * Presents an RmsConverterConfigPage in a property grid: each public property reads or writes a
 * field of Source and converts between the device's raw encoding and user units. Raw encodings
 * include fixed-point fractions, byte counts of 10 or 100 ms, packed bit flags and zero-terminated
 * char arrays; user units are percents, milliseconds, booleans and text. Nested view classes wrap
 * the serial port, analog output and discrete output entries of Source's arrays, and
 * UpdateFromSource rebinds them after the constructor has created them. Setters clamp out-of-range
 * numbers or throw ArgumentOutOfRangeException or ArgumentException, and the text setters validate
 * every part before writing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Globalization;
using System.ComponentModel;
using MyLib.PropertyGrid.Attributes;
using MyLib.PropertyGrid.Converters;
using LanvaDor.Common;
using System.Text.RegularExpressions;

namespace LanvaDor.RmsConverter
{
    /// <summary>
    /// Holds no copies of the page's values: every property goes straight through Source, inherited
    /// from ConfigPartView, so a change made through the grid takes effect in the page object at
    /// once.
    /// </summary>
    [TypeConverter(typeof(OrderedExpandableObjectConverter))]
    public class RmsConverterConfigPageView : ConfigPartView<RmsConverterConfigPage>
    {
        #region Constant texts

        /// <summary>
        /// Attribute arguments must be compile-time constants, so the grid section names are const
        /// strings that the Category attributes below share.
        /// </summary>
        const string

        CATEGORY_HARDWARE = "Аппаратура",

        CATEGORY_BASIC = "Основные",
        CATEGORY_CALCULATION = "Расчет",

        CATEGORY_SERIAL_IO = "Последовательные порты",
        CATEGORY_ANALOG_OUT = "Аналоговые выходы",
        CATEGORY_DISCRETE_OUT = "Дискретные выходы";

        #endregion

        #region Construction

        /// <summary>
        /// Label that tells this view apart from other views of the same page.
        /// </summary>
        public override string ViewName
        {
            get { return "профессиональный"; }
        }

        /// <summary>
        /// Creates the six child views once; their setters are private, so these instances persist,
        /// and UpdateFromSource only swaps what they point at. Without them UpdateFromSource would
        /// throw NullReferenceException.
        /// </summary>
        public RmsConverterConfigPageView()
        {
            Port1 = new SerialIOSettingsView();
            Port2 = new SerialIOSettingsView();
            AnalogOut1 = new AnalogOutSettingsView();
            AnalogOut2 = new AnalogOutSettingsView();
            DiscreteOut1 = new DiscreteOutSettingsView();
            DiscreteOut2 = new DiscreteOutSettingsView();
        }

        /// <summary>
        /// Binds each child view to element 0 or 1 of the matching Source array, whatever the
        /// configured port or output counts are, so each array must have at least two entries or
        /// indexing throws IndexOutOfRangeException.
        /// </summary>
        protected override void UpdateFromSource()
        {
            base.UpdateFromSource();
            Port1.Source = Source.SerialIO[0];
            Port2.Source = Source.SerialIO[1];
            AnalogOut1.Source = Source.AnalogOuts[0];
            AnalogOut2.Source = Source.AnalogOuts[1];
            DiscreteOut1.Source = Source.DiscreteOuts[0];
            DiscreteOut2.Source = Source.DiscreteOuts[1];
        }

        #endregion

        #region Property internal routines

        /// <summary>
        /// With IgnorePatternWhitespace the spaces in the pattern are ignored. It matches two
        /// unsigned decimals, each with an optional dot or comma fraction, separated by one or more
        /// non-digits, and it is not anchored, so surrounding text is skipped. Example: "80% ..
        /// 100%" gives A=80 and B=100. A minus sign only counts as a separator here.
        /// </summary>
        static readonly Regex regexTwoUnsignedDoubles = new Regex(
            @" (?<A> \d+([\.,]\d+)? ) \D+ (?<B> \d+([\.,]\d+)? ) ",
            RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);

        /// <summary>
        /// Same as regexTwoUnsignedDoubles, but the separator and B are optional. Example: "100 ±
        /// 2.5" gives A=100 and B=2.5, while "90" gives only A=90, and Groups["B"].Success is then
        /// false.
        /// </summary>
        static readonly Regex regexOneOrTwoUnsignedDoubles = new Regex(
            @" (?<A> \d+([\.,]\d+)? ) ( \D+ (?<B> \d+([\.,]\d+)? ) )? ",
            RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);

        /// <summary>
        /// Two optionally signed integers with a lazy non-digit separator, so the separator stops
        /// before a minus that belongs to B. Example: "-5 .. -10" gives A=-5 and B=-10, and "4-20"
        /// gives A=4 and B=20, because the single "-" is used up as the separator.
        /// </summary>
        static readonly Regex regexTwoInts = new Regex(
            @" (?<A> -? \d+ ) \D+? (?<B> -? \d+ ) ",
            RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);

        /// <summary>
        /// Sets the mask bits when flagValue is true and clears them otherwise, leaving all other
        /// bits as they were. Example: flags 0b10 with mask 0b01 and true gives 0b11. Callers cast
        /// the int result back to byte.
        /// </summary>
        static int ModifyFlags(int flags, int flagMask, bool flagValue)
        {
            if (!flagValue) return (flags & ~flagMask);
            return (flags | flagMask);
        }

        /// <summary>
        /// Unsigned fixed point to double: value / 2^fracBits. The shift is done on a long, so
        /// fracBits = 32 works; an int 1 &lt;&lt; 32 would wrap to 1. Example: 0x8000 with 16
        /// fractional bits gives 0.5.
        /// </summary>
        static double UFixedToFloat(uint value, int fracBits)
        {
            return ((double)value / (ulong)(1L << fracBits));
        }

        /// <summary>
        /// Signed fixed point to double, dividing by 2^fracBits computed as an int shift and read
        /// as uint, which holds for fracBits up to 31. Example: -32768 with 16 fractional bits
        /// gives -0.5.
        /// </summary>
        static double FixedToFloat(int value, int fracBits)
        {
            return ((double)value / (uint)(1 << fracBits));
        }

        /// <summary>
        /// Inverse of UFixedToFloat. Negative input throws. The product is rounded with Math.Round
        /// (midpoints go to the even neighbour) and capped at maxResult. Example: 0.25 with 16 bits
        /// gives 16384; 1.0 with 16 bits gives 65536, which a cap of ushort.MaxValue limits to
        /// 65535.
        /// </summary>
        static uint FloatToUFixed(double value, int fracBits, uint maxResult)
        {
            if (value < 0) throw new ArgumentOutOfRangeException();

            value = Math.Round(value * (ulong)(1L << fracBits));
            return (uint)((value < maxResult) ? value : maxResult);
        }

        /// <summary>
        /// Signed counterpart of FloatToUFixed: rounds value·2^fracBits and clamps it to
        /// [minResult, maxResult]. Example: 1.5 with 16 bits gives 98304, and -0.5 gives -32768.
        /// </summary>
        static int FloatToFixed(double value, int fracBits, int minResult, int maxResult)
        {
            value = Math.Round(value * (uint)(1 << fracBits));
            return (int)((value > minResult) ? ((value < maxResult) ? value : maxResult) : minResult);
        }

        /// <summary>
        /// Rounded division that saturates at 255 so the result fits a byte. Example: 1250 / 100
        /// gives (1250+50)/100 = 13; 30000 / 100 gives 300, capped to 255. Callers pass ushort
        /// values, so the addition cannot overflow a uint.
        /// </summary>
        static byte ScaleToByte(uint value, uint divisor)
        {
            value = ((value + divisor / 2) / divisor);
            return((byte)((value < 255)? value: 255));
        }

        /// <summary>
        /// Limits value to [min, max], checking min first. Example: Clamp(7, 2, 4) gives 4 and
        /// Clamp(0, 2, 4) gives 2.
        /// </summary>
        static int Clamp(int value, int min, int max)
        {
            return (value <= min ? min : value >= max ? max : value);
        }

        /// <summary>
        /// Reads a zero-terminated char buffer: the text ends at the first NUL, or at the buffer
        /// end if there is none. Example: {'m','V','\0','x'} gives "mV".
        /// </summary>
        static string GetString(char[] chars)
        {
            int i = Array.IndexOf(chars, (char)0);
            if (i < 0) i = chars.Length;
            return new string(chars, 0, i);
        }

        /// <summary>
        /// Writes s into the fixed buffer, silently cutting it to the buffer length. A terminating
        /// NUL is written only when there is room, so text that exactly fills the buffer has none,
        /// and GetString then reads the whole buffer. Characters after the NUL are left as they
        /// were but are never read back. A null s throws on s.Length.
        /// </summary>
        static void SetString(char[] chars, string s)
        {
            int i = s.Length;
            if (i > chars.Length) i = chars.Length;
            s.CopyTo(0, chars, 0, i);
            if (i < chars.Length) chars[i] = (char)0;
        }

        /// <summary>
        /// Makes both "2.5" and "2,5" parse by swapping whichever separator is not the current
        /// culture's for the one that is. AllowDecimalPoint allows no sign, grouping or whitespace;
        /// the regex captures fed in here contain only digits and one separator.
        /// </summary>
        static double StringToDouble(string s)
        {
            return double.Parse(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == "." ? s.Replace(',', '.') : s.Replace('.', ','),
                                NumberStyles.AllowDecimalPoint);
        }

        #endregion

        #region Common settings properties

        /// <summary>
        /// Stored as a raw byte; PowerEnum codes go in steps of 0x10.
        /// </summary>
        [DisplayName("Питание"), Description("Питание устройства."), Category(CATEGORY_HARDWARE), Order(3), Browsable(true)]
        public PowerEnum PowerId
        {
            get{return (PowerEnum)this.Source.PowerId;}
            set{this.Source.PowerId = (byte)value;}
        }

        /// <summary>
        /// Only two results are possible: any input of 1 or less, including 0, stores 1, and
        /// anything larger stores SerialIOMaxCount. Example: 5 stores SerialIOMaxCount.
        /// </summary>
        [Description("Количество последовательных портов общего назначения. Допустимые значения: 1 или 2."), Category(CATEGORY_HARDWARE), Order(0), DisplayName("Портов"), Browsable(true)]
        public byte SerialIOCount
        {
            get{return this.Source.SerialIOCount;}
            set
            {
                this.Source.SerialIOCount = (byte)((value <= 1) ? 1 : RmsConverterConfigPage.SerialIOMaxCount);
            }
        }

        /// <summary>
        /// Values at or above AnalogOutsMaxCount store the maximum; 0 is kept, meaning no analog
        /// outputs.
        /// </summary>
        [Description("Количество аналоговых выходов общего назначения. Допустимые значения: от 0 до 2."), Category(CATEGORY_HARDWARE), Order(1), DisplayName("Аналог. выходов"), Browsable(true)]
        public byte AnalogOutsCount
        {
            get { return this.Source.AnalogOutsCount; }
            set { this.Source.AnalogOutsCount = (byte)((value >= RmsConverterConfigPage.AnalogOutsMaxCount) ? RmsConverterConfigPage.AnalogOutsMaxCount : value); }
        }

        /// <summary>
        /// Same clamping as AnalogOutsCount, against DiscreteOutsMaxCount.
        /// </summary>
        [Description("Количество дискретных выходов общего назначения. Допустимые значения: от 0 до 2."), Category(CATEGORY_HARDWARE), Order(2), DisplayName("Дискр. выходов"), Browsable(true)]
        public byte DiscreteOutsCount
        {
            get { return this.Source.DiscreteOutsCount; }
            set { this.Source.DiscreteOutsCount = (byte)((value >= RmsConverterConfigPage.DiscreteOutsMaxCount) ? RmsConverterConfigPage.DiscreteOutsMaxCount : value); }
        }

        #endregion

        #region Input settings properties

        /// <summary>
        /// Stored as an sbyte exponent step, from -3 to 3 in NominalValueExpEnum.
        /// </summary>
        [Description("Множитель представления номинального значения величины входного реального электрического сигнала в указанных в конфигурации единицах."), Category(CATEGORY_HARDWARE), Order(4), DisplayName("Множитель входа"), Browsable(true)]
        public NominalValueExpEnum NominalInputValueExp
        {
            get { return (NominalValueExpEnum)this.Source.NominalInputValueExp; }
            set { this.Source.NominalInputValueExp = (sbyte)value; }
        }

        /// <summary>
        /// Rejects negative values but accepts 0.
        /// </summary>
        [Description("Номинальное значение величины входного реального электрического сигнала в указанных в конфигурации единицах."), Category(CATEGORY_HARDWARE), Order(5), DisplayName("Номинальный вход"), Browsable(true)]
        [TypeConverter(typeof(AltSingleConverter))]
        public float NominalInputValue
        {
            get
            {
                return this.Source.NominalInputValue;
            }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException();
                this.Source.NominalInputValue = value;
            }
        }

        /// <summary>
        /// Goes through GetString and SetString, so text longer than the Source buffer is cut short
        /// without an error.
        /// </summary>
        [Description("Единица измерения реального входного электрического сигнала. Максимум 10 символов."), Category(CATEGORY_HARDWARE), Order(6), DisplayName("Входная ед. изм."), Browsable(true)]
        public string UnitText
        {
            get { return GetString(this.Source.UnitText); }
            set { SetString(this.Source.UnitText, value); }
        }

        /// <summary>
        /// Bit 0 of Source.Flags. The setter changes only that bit and keeps CyclicMenu and any
        /// other bits.
        /// </summary>
        [Description("Режим измерения. Устанавливает приоритет точности преобразования биполярного сигнала в ущерб точности униполярного и наоборот."), Category(CATEGORY_BASIC), Order(0), DisplayName("Режим измерения"), Browsable(true)]
        [UFStringEquivalents("DC", "AC")]
        [TypeConverter(typeof(AltBooleanConverter))]
        public bool MeasurementACMode
        {
            get { return ((Source.Flags & (byte)FlagsEnum.MeasurementACMode) != 0); }
            set { Source.Flags = (byte)ModifyFlags(Source.Flags, (int)FlagsEnum.MeasurementACMode, value); }
        }

        /// <summary>
        /// Bit positions in the page-level Source.Flags byte. Only bits 0 and 1 are read or written
        /// by this view.
        /// </summary>
        enum FlagsEnum
        {
            MeasurementACMode = 1 << 0,
            CyclicMenu = 1 << 1,
        }

        /// <summary>
        /// Bit 1 of Source.Flags, updated through ModifyFlags like MeasurementACMode.
        /// </summary>
        [Description("Способ перехода между элементами меню одного уровня."), Category(CATEGORY_BASIC), Order(1), DisplayName("Меню"), Browsable(true)]
        [UFStringEquivalents("обычное", "цикличное")]
        [TypeConverter(typeof(AltBooleanConverter))]
        public bool CyclicMenu
        {
            get { return ((Source.Flags & (byte)FlagsEnum.CyclicMenu) != 0); }
            set { Source.Flags = (byte)ModifyFlags(Source.Flags, (int)FlagsEnum.CyclicMenu, value); }
        }

        /// <summary>
        /// Maps the whole ushort range straight through; the description marks 0 as turning the
        /// password off.
        /// </summary>
        [Description("Пароль входа в меню с лицевой панели. Допустимые значения от 0 до 65535. Значение 0 отключает использование пароля."), Category(CATEGORY_BASIC), Order(2), DisplayName("Пароль меню"), Browsable(true)]
        public ushort PassNumber
        {
            get { return Source.PassNumber; }
            set { Source.PassNumber = value; }
        }

        #endregion

        #region Display settings properties

        /// <summary>
        /// Raw byte cast to and from ScaleTypeEnum.
        /// </summary>
        [Description("Тип шкалы дисплея."), Category(CATEGORY_BASIC), Order(3), DisplayName("Шкала"), Browsable(true)]
        public ScaleTypeEnum ScaleType
        {
            get { return (ScaleTypeEnum)this.Source.ScaleType; }
            set { this.Source.ScaleType = (byte)value; }
        }

        /// <summary>
        /// Raw byte holding a DotPositionEnum code, from 0 to 3 digits after the point.
        /// </summary>
        [Description("Позиция десятичной точки представления частоты на дисплее."), Category(CATEGORY_BASIC), Order(4), DisplayName("Поз. точки частоты"), Browsable(true)]
        public DotPositionEnum FreqDotPosition
        {
            get { return (DotPositionEnum)this.Source.FreqDotPosition; }
            set { this.Source.FreqDotPosition = (byte)value; }
        }

        /// <summary>
        /// Same encoding as FreqDotPosition, for the RMS reading.
        /// </summary>
        [Description("Позиция десятичной точки представления среднеквадратического значения измеряемой величины на дисплее."), Category(CATEGORY_BASIC), Order(5), DisplayName("Поз. точки СКЗ"), Browsable(true)]
        public DotPositionEnum RmsDotPosition
        {
            get { return (DotPositionEnum)this.Source.RmsDotPosition; }
            set { this.Source.RmsDotPosition = (byte)value; }
        }

        /// <summary>
        /// Stored in a byte as a count of 100 ms. The setter rounds to the nearest step and
        /// saturates, so the largest value is 25500. Example: 149 stores 1 and reads back as 100;
        /// 150 stores 2 and reads back as 200.
        /// </summary>
        [Description("Минимальный период обновления значений на дисплее в миллисекундах. Максимальное значение 25500."), Category(CATEGORY_BASIC), Order(6), DisplayName("Период обнов. дисплея"), Browsable(true)]
        public ushort DisplayUpdateTime
        {
            get { return (ushort)(Source.DisplayUpdateTime * 100); }
            set { Source.DisplayUpdateTime = ScaleToByte(value, 100); }
        }

        /// <summary>
        /// A ushort holding a fraction of nominal with 16 fractional bits, shown as a percent.
        /// Example: 1% gives 0.01·65536 = 655.36, stored as 655, which reads back as 0.999%. The
        /// largest value is 65535, just under 100%, and negative input throws.
        /// </summary>
        [Description("Нечувствительность дисплея к изменениям частоты измеряемой величины. Задается в процентах от номинального значения 50Гц."), Category(CATEGORY_BASIC), Order(7), DisplayName("Гистерезис частоты"), Browsable(true)]
        [UFNumberFormat("0.###")]
        [TypeConverter(typeof(AltDoubleConverter))]
        public double DisplayFreqHisteresis
        {
            get { return UFixedToFloat(Source.DisplayFreqHisteresis, 16) * 100; }
            set { Source.DisplayFreqHisteresis = (ushort)FloatToUFixed(value / 100, 16, ushort.MaxValue); }
        }

        /// <summary>
        /// Same 16-bit fraction encoding as DisplayFreqHisteresis.
        /// </summary>
        [Description("Нечувствительность дисплея к изменениям среднеквадратичного значения измеряемой величины. Задается в процентах от номинального значения измеряемой величины."), Category(CATEGORY_BASIC), Order(8), DisplayName("Гистерезис СКЗ"), Browsable(true)]
        [UFNumberFormat("0.###")]
        [TypeConverter(typeof(AltDoubleConverter))]
        public double DisplayRmsHisteresis
        {
            get { return UFixedToFloat(Source.DisplayRmsHisteresis, 16) * 100; }
            set { Source.DisplayRmsHisteresis = (ushort)FloatToUFixed(value / 100, 16, ushort.MaxValue); }
        }

        /// <summary>
        /// Stores only the excess over 100%: raw = (percent/100 − 1)·65536. Example: 120% gives
        /// 0.2·65536 = 13107.2, stored as 13107. The usable range runs from 100% to just under
        /// 200%; below 100% the fraction is negative and FloatToUFixed throws.
        /// </summary>
        [Description("Коэффициент отношения максимального действующего значения величины к номинальному. Задается в процентах от номинального значения измеряемой величины."), Category(CATEGORY_BASIC), Order(9), DisplayName("Верхний порог"), Browsable(true)]
        [UFNumberFormat("0.###")]
        [TypeConverter(typeof(AltDoubleConverter))]
        public double DisplayRmsHighFactor
        {
            get { return (UFixedToFloat(Source.DisplayRmsHighFactor, 16) + 1) * 100; }
            set { Source.DisplayRmsHighFactor = (ushort)FloatToUFixed(value / 100 - 1, 16, ushort.MaxValue); }
        }

        /// <summary>
        /// Same 16-bit fraction encoding as DisplayRmsHisteresis, without the offset that
        /// DisplayRmsHighFactor uses.
        /// </summary>
        [Description("Коэффициент отношения минимального действующего значения измеряемой величины, которое не приравнивается на дисплее к нулю, к номинальному. Задается в процентах от номинального значения измеряемой величины."), Category(CATEGORY_BASIC), Order(10), DisplayName("Нижний порог"), Browsable(true)]
        [UFNumberFormat("0.###")]
        [TypeConverter(typeof(AltDoubleConverter))]
        public double DisplayRmsLowFactor
        {
            get { return UFixedToFloat(Source.DisplayRmsLowFactor, 16) * 100; }
            set { Source.DisplayRmsLowFactor = (ushort)FloatToUFixed(value / 100, 16, ushort.MaxValue); }
        }

        /// <summary>
        /// A byte from 0 to 255 shown as 0 to 100%. The setter rounds before checking the sign, so
        /// a tiny negative such as -0.1% rounds to zero and is stored as 0. Example: 50% gives
        /// 127.5, which rounds to even as 128 and reads back as 50.2%. Above 100% it is capped at
        /// 255.
        /// </summary>
        [Description("Яркость дисплея в процентах."), Category(CATEGORY_BASIC), Order(11), DisplayName("Яркость"), Browsable(true)]
        [UFNumberFormat("0.#")]
        [TypeConverter(typeof(AltDoubleConverter))]
        public double DisplayBrightness
        {
            get { return Source.DisplayBrightness / 2.55; }
            set
            {
                value = Math.Round(value * 2.55);
                if (value < 0) throw new ArgumentOutOfRangeException();
                Source.DisplayBrightness = (byte)((value < 255) ? value : 255);
            }
        }

        /// <summary>
        /// Stored as a count of 10 ms in a byte, through ScaleToByte, so the largest value is 2550
        /// and inputs round to the nearest 10.
        /// </summary>
        [Description("Числитель скважности мигания дисплея - время горения дисплея при мигании в миллисекундах. Максимальное значение 2550."), Category(CATEGORY_BASIC), Order(12), DisplayName("Числ. скваж. миг."), Browsable(true)]
        public ushort DisplayFlashOnTime
        {
            get { return (ushort)(Source.DisplayFlashOnTime * 10); }
            set { Source.DisplayFlashOnTime = ScaleToByte(value, 10); }
        }

        /// <summary>
        /// Same 10 ms byte encoding as DisplayFlashOnTime.
        /// </summary>
        [Description("Знаменатель скважности мигания дисплея - время гашения дисплея при мигании в миллисекундах. Максимальное значение 2550."), Category(CATEGORY_BASIC), Order(13), DisplayName("Знам. скваж. миг."), Browsable(true)]
        public ushort DisplayFlashOffTime
        {
            get { return (ushort)(Source.DisplayFlashOffTime * 10); }
            set { Source.DisplayFlashOffTime = ScaleToByte(value, 10); }
        }

        /// <summary>
        /// Stored as a count of 100 ms in a byte, with a maximum of 25500, like DisplayUpdateTime.
        /// </summary>
        [Description("Минимальное время горения RS-индикатора в миллисекундах. Максимальное значение 25500."), Category(CATEGORY_BASIC), Order(14), DisplayName("Мин. акт. RS-инд."), Browsable(true)]
        public ushort RsLedOnHysteresisTime
        {
            get { return (ushort)(Source.RsLedOnHysteresisTime * 100); }
            set { Source.RsLedOnHysteresisTime = ScaleToByte(value, 100); }
        }

        /// <summary>
        /// Same 100 ms byte encoding as RsLedOnHysteresisTime.
        /// </summary>
        [Description("Минимальное время гашения RS-индикатора в миллисекундах. Максимальное значение 25500."), Category(CATEGORY_BASIC), Order(15), DisplayName("Мин. пас. RS-инд."), Browsable(true)]
        public ushort RsLedOffHysteresisTime
        {
            get { return (ushort)(Source.RsLedOffHysteresisTime * 100); }
            set { Source.RsLedOffHysteresisTime = ScaleToByte(value, 100); }
        }

        #endregion

        #region Output settings properties

        /// <summary>
        /// sbyte exponent step, stored like NominalInputValueExp.
        /// </summary>
        [Description("Множитель представления номинального значения величины сигнала в заказном диапазоне в указанных в конфигурации единицах."), Category(CATEGORY_BASIC), Order(16), DisplayName("Множитель заказ. знач."), Browsable(true)]
        public NominalValueExpEnum NominalOutputValueExp
        {
            get{return (NominalValueExpEnum)this.Source.NominalOutputValueExp;}
            set{this.Source.NominalOutputValueExp = (sbyte)value;}
        }

        /// <summary>
        /// Accepts any float, including negative values; this setter does not enforce any order
        /// against NominalOutputMaxValue.
        /// </summary>
        [Description("Номинальное минимальное значение величины сигнала в заказном диапазоне в указанных в конфигурации единицах."), Category(CATEGORY_BASIC), Order(17), DisplayName("Ном. мин. заказ. знач."), Browsable(true)]
        [TypeConverter(typeof(AltSingleConverter))]
        public float NominalOutputMinValue
        {
            get{return this.Source.NominalOutputMinValue;}
            set{this.Source.NominalOutputMinValue = value;}
        }

        /// <summary>
        /// Passed straight through, like NominalOutputMinValue.
        /// </summary>
        [Description("Номинальное максимальное значение величины сигнала в заказном диапазоне в указанных в конфигурации единицах."), Category(CATEGORY_BASIC), Order(18), DisplayName("Ном. макс. заказ. знач."), Browsable(true)]
        [TypeConverter(typeof(AltSingleConverter))]
        public float NominalOutputMaxValue
        {
            get { return this.Source.NominalOutputMaxValue; }
            set { this.Source.NominalOutputMaxValue = value; }
        }

        /// <summary>
        /// Uses the same zero-terminated buffer handling, and the same silent cut, as UnitText.
        /// </summary>
        [Description("Единица измерения значения величины сигнала в заказном диапазоне. Максимум 10 символов."), Category(CATEGORY_BASIC), Order(19), DisplayName("Заказная ед. изм."), Browsable(true)]
        public string ScaledUnitText
        {
            get { return GetString(this.Source.ScaledUnitText); }
            set { SetString(this.Source.ScaledUnitText, value); }
        }

        #endregion

        #region Calculation settings properties

        /// <summary>
        /// Signed 16.16 fixed point, saturating at the int range. Example: 1.5 stores 98304.
        /// </summary>
        [Description("Смещение нуля во внутренних единицах драйвера АЦП."), Category(CATEGORY_CALCULATION), Order(0), DisplayName("Смещение нуля"), Browsable(true)]
        [UFNumberFormat("0.####")]
        [TypeConverter(typeof(AltDoubleConverter))]
        public double ZeroOffset
        {
            get { return FixedToFloat(Source.ZeroOffset, 16);}
            set { Source.ZeroOffset = FloatToFixed(value, 16, int.MinValue, int.MaxValue); }
        }

        /// <summary>
        /// Stored as a count of 10 in a byte, with a maximum of 2550, and rounded to the nearest
        /// 10.
        /// </summary>
        [Description("Период формирования (накопления) внутренних результатов измерений. Максимальное значение 2550."), Category(CATEGORY_CALCULATION), Order(1), DisplayName("Период усреднения"), Browsable(true)]
        public ushort AveragingTime
        {
            get { return (ushort)(Source.AveragingTime * 10); }
            set { Source.AveragingTime = ScaleToByte(value, 10); }
        }

        /// <summary>
        /// The sbyte type itself limits the range to -128..127, so no further check is needed.
        /// </summary>
        [Description("Двоичная экспонента предварительной нормализации частоты. Допустимые значения: -128..127."), Category(CATEGORY_CALCULATION), Order(2), DisplayName("Предв. эксп. частоты"), Browsable(true)]
        public sbyte FreqNormalizationPreshift
        {
            get { return Source.FreqNormalizationPreshift; }
            set { Source.FreqNormalizationPreshift = value; }
        }

        /// <summary>
        /// sbyte passed straight through, like FreqNormalizationPreshift.
        /// </summary>
        [Description("Двоичная экспонента предварительной нормализации среднеквадратичного значения измеряемой величины. Допустимые значения: -128..127."), Category(CATEGORY_CALCULATION), Order(3), DisplayName("Предв. эксп. СКЗ"), Browsable(true)]
        public sbyte RmsNormalizationPreshift
        {
            get { return Source.RmsNormalizationPreshift; }
            set { Source.RmsNormalizationPreshift = value; }
        }

        /// <summary>
        /// Clamped between 2 and the actual coefficient array length. Example: with 4 coefficients,
        /// 7 stores 4 and 0 stores 2.
        /// </summary>
        [Description("Длина части полинома нормализации значения частоты, используемая для расчета ее нормального значения. Диапазон допустимых значений: 2..4."), Category(CATEGORY_CALCULATION), Order(4), DisplayName("Длина ПНЧ"), Browsable(true)]
        public byte FreqNormalizationCoeffsLen
        {
            get { return Source.FreqNormalizationCoeffsLen; }
            set { Source.FreqNormalizationCoeffsLen = (byte)Clamp(value, 2, Source.FreqNormalizationCoeffs.Length); }
        }

        /// <summary>
        /// Same clamping as FreqNormalizationCoeffsLen, against RmsNormalizationCoeffs.Length.
        /// </summary>
        [Description("Длина части полинома нормализации средневкадратичного значения, используемая для расчета нормального среднеквадратичного значения. Диапазон допустимых значений: 2..6."), Category(CATEGORY_CALCULATION), Order(5), DisplayName("Длина ПНС"), Browsable(true)]
        public byte RmsNormalizationCoeffsLen
        {
            get { return Source.RmsNormalizationCoeffsLen; }
            set { Source.RmsNormalizationCoeffsLen = (byte)Clamp(value, 2, Source.RmsNormalizationCoeffs.Length); }
        }

        /// <summary>
        /// Read-only, but it returns the Source array itself, so element edits made in the grid
        /// write directly into the page.
        /// </summary>
        [Description("Коэффициенты полинома нормализации значения частоты."), Category(CATEGORY_CALCULATION), Order(6), DisplayName("Полином норм. частоты"), Browsable(true)]
        [TypeConverter(typeof(AltArrayConverter))]
        public float[] FreqNormalizationCoeffs
        {
            get { return Source.FreqNormalizationCoeffs; }
        }

        /// <summary>
        /// Returns Source's own array, like FreqNormalizationCoeffs.
        /// </summary>
        [Description("Коэффициенты полинома нормализации среднеквадратического значения."), Category(CATEGORY_CALCULATION), Order(7), DisplayName("Полином норм. ср.-кв."), Browsable(true)]
        [TypeConverter(typeof(AltArrayConverter))]
        public float[] RmsNormalizationCoeffs
        {
            get { return Source.RmsNormalizationCoeffs; }
        }

        /// <summary>
        /// Makes the collapsed array row show an empty string instead of a summary; every other
        /// conversion, including the element list used when expanding, is left to ArrayConverter.
        /// </summary>
        class AltArrayConverter: ArrayConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                return (destinationType == typeof(string)) ? string.Empty : base.ConvertTo(context, culture, value, destinationType);
            }
        }

        #endregion

        #region Serial I/O properties

        /// <summary>
        /// Bound to Source.SerialIO[0] by UpdateFromSource.
        /// </summary>
        [Description("Основной последовательный порт."), Category(CATEGORY_SERIAL_IO), Order(0), DisplayName("Основной порт"), Browsable(true)]
        public SerialIOSettingsView Port1 { get; private set; }

        /// <summary>
        /// Bound to Source.SerialIO[1] by UpdateFromSource.
        /// </summary>
        [Description("Дополнительный последовательный порт."), Category(CATEGORY_SERIAL_IO), Order(1), DisplayName("Дополнительный порт"), Browsable(true)]
        public SerialIOSettingsView Port2 { get; private set; }

        /// <summary>
        /// View over a single SerialIOSettings entry; its Source is assigned by the parent's
        /// UpdateFromSource.
        /// </summary>
        [TypeConverter(typeof(OrderedExpandableObjectConverter))]
        public class SerialIOSettingsView: ConfigPartView<RmsConverterConfigPage.SerialIOSettings>
        {
            /// <summary>
            /// Accepts any uint. A value of 0 is shown and parsed through BaudrateConverter's
            /// special label, and ToString reports the port as unused.
            /// </summary>
            [Description("Скорость обмена в бит/с."), Order(0), DisplayName("Скорость"), Browsable(true)]
            [NotifyParentProperty(true)]
            [TypeConverter(typeof(BaudrateConverter))]
            public uint Baudrate
            {
                get{return this.Source.Baudrate;}
                set
                {
                    this.Source.Baudrate = value;
                }
            }

            /// <summary>
            /// Offers a drop-down of common rates but leaves the list non-exclusive, so any typed
            /// rate is accepted. It also maps 0 to and from a labelled "off" text.
            /// </summary>
            class BaudrateConverter: UInt32Converter
            {
                const string
                    zeroValueText = "0 (отключение)";

                public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
                {
                    return true;
                }

                public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
                {
                    return false;
                }

                /// <summary>
                /// Shared static list; it includes 0 so that turning the port off can be picked
                /// from the drop-down.
                /// </summary>
                static StandardValuesCollection standardValues = new StandardValuesCollection(new uint[]
                {
                    0, 1200, 2400, 4800, 9600, 14400, 19200, 28800,
                    38400, 57600, 76800, 115200,
                    230400, 500000, 1000000,
                });

                public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
                {
                    return standardValues;
                }

                /// <summary>
                /// Only the value 0 is replaced by the label when converting to string; all other
                /// values and target types use UInt32Converter.
                /// </summary>
                public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
                {
                    if ((uint)value == 0 && destinationType == typeof(string)) return zeroValueText;
                    return base.ConvertTo(context, culture, value, destinationType);
                }

                public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
                {
                    if (value is string)
                    {
                        // Must match zeroValueText exactly. Any other text falls through to
                        // ordinary uint parsing.
                        if ((string)value == zeroValueText) return (uint)0;
                    }
                    return base.ConvertFrom(context, culture, value);
                }
            }

            /// <summary>
            /// Codes stored in ParityStopBits from bit 2 upward; the values also index ParityChars.
            /// </summary>
            [TypeConverter(typeof(AltEnumConverter<ParityBitEnum>))]
            public enum ParityBitEnum
            {
                [UFStringEquivalent("нет")]
                None = 0,
                [UFStringEquivalent("нечетность")]
                Odd = 1,
                [UFStringEquivalent("четность")]
                Even = 2,
            }

            /// <summary>
            /// ParityStopBits packs the stop-bit code in bits 0–1 and parity above them. The setter
            /// keeps bits 0–1, clears the rest and ORs in parity &lt;&lt; 2. Example: stop bits One
            /// (1) with Even (2) gives 0x01 | 0x08 = 0x09.
            /// </summary>
            [Description("Способ выявления ошибок приема."), Order(1), DisplayName("Контроль"), Browsable(true)]
            [NotifyParentProperty(true)]
            public ParityBitEnum Parity
            {
                get{return (ParityBitEnum)(Source.ParityStopBits >> 2);}
                set
                {
                    Source.ParityStopBits &= 0x03;
                    Source.ParityStopBits |= (byte)((byte)value << 2);
                }
            }

            /// <summary>
            /// Indexed by the parity code in ToString: N, O and E for codes 0, 1 and 2.
            /// </summary>
            const string ParityChars = "NOE";

            /// <summary>
            /// Four codes that fill bits 0–1 of ParityStopBits; they also index StopBitsStrings.
            /// </summary>
            [TypeConverter(typeof(AltEnumConverter<StopBitsEnum>))]
            public enum StopBitsEnum
            {
                [UFStringEquivalent("0.5")]
                Half = 0,
                [UFStringEquivalent("1")]
                One = 1,
                [UFStringEquivalent("1.5")]
                OneAndHalf = 2,
                [UFStringEquivalent("2")]
                Two = 3,
            }

            /// <summary>
            /// Shifting right and then left by 2 clears bits 0–1 while keeping parity, and the OR
            /// then puts in the new code. Example: 0x09 set to Two (3) gives 0x08 | 3 = 0x0B.
            /// </summary>
            [Description("Количество используемых стоп-бит."), Order(2), DisplayName("Стоп-биты"), Browsable(true)]
            [NotifyParentProperty(true)]
            public StopBitsEnum StopBits
            {
                get { return (StopBitsEnum)(Source.ParityStopBits & 0x03); }
                set
                {
                    Source.ParityStopBits >>= 2;
                    Source.ParityStopBits <<= 2;
                    Source.ParityStopBits |= (byte)value;
                }
            }

            /// <summary>
            /// Indexed by the low two bits in ToString; it covers all four possible 2-bit codes, in
            /// the same order as StopBitsEnum.
            /// </summary>
            static readonly string[] StopBitsStrings = new string[]
            {
                "0.5", "1", "1.5", "2"
            };

            /// <summary>
            /// Rejects 0 and 0xFF, so only 1 to 254 can be stored.
            /// </summary>
            [Description("Адрес устройства."), Order(3), DisplayName("Адрес"), Browsable(true)]
            [NotifyParentProperty(true)]
            public byte Address
            {
                get{return this.Source.Address;}
                set
                {
                    if (value == 0 || value == 0xff) throw new ArgumentOutOfRangeException();
                    this.Source.Address = value;
                }
            }

            /// <summary>
            /// Stored in a byte as a count of 8 ms, so the largest value is 2040. Example: 100
            /// gives (100+4)/8 = 13, which reads back as 104.
            /// </summary>
            [Description("Дополнительное время ожидания данных в пределах кадра в миллисекундах. Максимальное значение 2040."), Order(3), DisplayName("Доп. ожидание"), Browsable(true)]
            public ushort AdditionalWaitTime
            {
                get{return (ushort)(Source.AdditionalWaitTime * 8);}
                set{Source.AdditionalWaitTime = ScaleToByte(value, 8);}
            }

            /// <summary>
            /// One-line summary for the collapsed row: "address: rate-parity-stopbits". Example:
            /// address 1, 9600 baud, parity None and stop bits One give "1: 9600-N-1". A rate of 0
            /// shows the unused text instead.
            /// </summary>
            public override string ToString()
            {
                return Source.Baudrate == 0 ? "не задействован" :
                    string.Format("{0}: {1}-{2}-{3}", Source.Address, Source.Baudrate, ParityChars[Source.ParityStopBits >> 2], StopBitsStrings[Source.ParityStopBits & 0x03]);
            }
        }

        #endregion

        #region Analog output properties

        /// <summary>
        /// Bound to Source.AnalogOuts[0] by UpdateFromSource.
        /// </summary>
        [Description("Аналоговый выход 1."), Category(CATEGORY_ANALOG_OUT), Order(0), DisplayName("Выход 1"), Browsable(true)]
        public AnalogOutSettingsView AnalogOut1 { get; private set; }
        
        /// <summary>
        /// Bound to Source.AnalogOuts[1] by UpdateFromSource.
        /// </summary>
        [Description("Аналоговый выход 2."), Category(CATEGORY_ANALOG_OUT), Order(1), DisplayName("Выход 2"), Browsable(true)]
        public AnalogOutSettingsView AnalogOut2 { get; private set; }

        /// <summary>
        /// View over a single AnalogOutSettings entry, rebound by the parent's UpdateFromSource.
        /// </summary>
        [TypeConverter(typeof(OrderedExpandableObjectConverter))]
        public class AnalogOutSettingsView : ConfigPartView<RmsConverterConfigPage.AnalogOutSettings>
        {
            /// <summary>
            /// Bits of this output's own Flags byte, separate from the page-level FlagsEnum.
            /// </summary>
            enum FlagsEnum
            {
                Inversion = 1 << 0,
                Strict = 1 << 1,
            }

            /// <summary>
            /// Bit 0 of the output's Flags; ToString also reads it to add the inversion note.
            /// </summary>
            [Description("Инверсия минимального и максимального номинальных выходных значений."), Order(0), DisplayName("Инверсия")]
            [UFStringEquivalents("выключена", "включена")]
            [TypeConverter(typeof(AltBooleanConverter))]
            [NotifyParentProperty(true)]
            [Browsable(true)]
            public bool Inversion
            {
                get{return (Source.Flags & (byte)FlagsEnum.Inversion) != 0;}
                set{this.Source.Flags = (byte)ModifyFlags(this.Source.Flags, (int)FlagsEnum.Inversion, value);}
            }

            /// <summary>
            /// Bit 1 of the output's Flags, changed through ModifyFlags so the Inversion bit is
            /// kept.
            /// </summary>
            [Description("Границы, определяющие свободу соответствия аналогового сигнала значению выводимой величины."), Order(1), DisplayName("Границы")]
            [UFStringEquivalents("аппаратно достигаемые", "строго заданные")]
            [TypeConverter(typeof(AltBooleanConverter))]
            [Browsable(true)]
            public bool Strict
            {
                get{return (Source.Flags & (byte)FlagsEnum.Strict) != 0;}
                set{this.Source.Flags = (byte)ModifyFlags(this.Source.Flags, (int)FlagsEnum.Strict, value);}
            }

            /// <summary>
            /// Raw byte ValueIdentifierEnum code. Code 0 (None) makes ToString report the output as
            /// unused.
            /// </summary>
            [Description("Величина, значение которой должно быть представлено аналоговым сигналом."), Order(2), DisplayName("Выводимая величина"), Browsable(true)]
            [NotifyParentProperty(true)]
            public ValueIdentifierEnum ValueId
            {
                get{return (ValueIdentifierEnum)Source.ValueId;}
                set{Source.ValueId = (byte)value;}
            }

            /// <summary>
            /// Both bounds are unsigned fractions with 31 fractional bits, so 100% is 2^31 and the
            /// range ends just under 200%, where the value saturates at uint.MaxValue. The setter
            /// parses two unsigned numbers, converts both and requires min &lt; max before writing,
            /// so rejected text leaves Source unchanged. Example: "80% .. 100%" gives 1717986918
            /// and 2147483648.
            /// </summary>
            [Description("Диапазон значений величины, который должет быть отображен (преобразован) в заданный диапазонон изменения выходного аналогового сигнала. Задается в процентах он номинального значения выводимой величины."), Order(3), DisplayName("Выводимый диапазон"), Browsable(true)]
            [StandardStringValues("0% .. 100%", "50% .. 100%", "75% .. 100%", "80% .. 100%", "90% .. 100%")]
            [TypeConverter(typeof(AltStringConverter))]
            [NotifyParentProperty(true)]
            public string InputFactors
            {
                get
                {
                    return string.Format("{0:0.###}% .. {1:0.###}%",
                        UFixedToFloat(Source.InputMinFactor, 31) * 100,
                        UFixedToFloat(Source.InputMaxFactor, 31) * 100);
                }
                set
                {
                    Match m = regexTwoUnsignedDoubles.Match(value);
                    if (!m.Success) throw new ArgumentException();

                    uint minFactor = FloatToUFixed(StringToDouble(m.Groups["A"].Value) / 100, 31, uint.MaxValue);
                    uint maxFactor = FloatToUFixed(StringToDouble(m.Groups["B"].Value) / 100, 31, uint.MaxValue);
                    if (minFactor >= maxFactor) throw new ArgumentException();
                    Source.InputMinFactor = minFactor;
                    Source.InputMaxFactor = maxFactor;
                }
            }

            /// <summary>
            /// Plain shorts parsed with regexTwoInts. short.Parse throws OverflowException outside
            /// -32768..32767, and min must be below max. Both checks come before the writes.
            /// Example: "4 .. 20" stores 4 and 20.
            /// </summary>
            [Description("Диапазонон изменения выходного аналогового сигнала. Задается в универсальных относительных единицах (в том числе миллиамперах)."), Order(4), DisplayName("Выходной диапазон"), Browsable(true)]
            [StandardStringValues("0 .. 5", "2 .. 10", "0 .. 10", "4 .. 20", "0 .. 20")]
            [TypeConverter(typeof(AltStringConverter))]
            [NotifyParentProperty(true)]
            public string OutputValues
            {
                get
                {
                    return string.Format("{0} .. {1}",
                        Source.OutputMinValue,
                        Source.OutputMaxValue);
                }
                set
                {
                    Match m = regexTwoInts.Match(value);
                    if (!m.Success) throw new ArgumentException();

                    short minValue = short.Parse(m.Groups["A"].Value, NumberStyles.AllowLeadingSign);
                    short maxValue = short.Parse(m.Groups["B"].Value, NumberStyles.AllowLeadingSign);
                    if (minValue >= maxValue) throw new ArgumentException();
                    Source.OutputMinValue = minValue;
                    Source.OutputMaxValue = maxValue;
                }
            }

            /// <summary>
            /// Parsed and validated in the same way as OutputValues, but stored in NominalMinValue
            /// and NominalMaxValue.
            /// </summary>
            [Description("Номинальный диапазонон изменения выходного аналогового сигнала. Задается в универсальных относительных единицах (в том числе миллиамперах)."), Order(5), DisplayName("Номинальный диапазон"), Browsable(true)]
            [StandardStringValues("0 .. 5", "2 .. 10", "0 .. 10", "4 .. 20", "0 .. 20")]
            [TypeConverter(typeof(AltStringConverter))]
            public string NominalValues
            {
                get
                {
                    return string.Format("{0} .. {1}",
                        Source.NominalMinValue,
                        Source.NominalMaxValue);
                }
                set
                {
                    Match m = regexTwoInts.Match(value);
                    if (!m.Success) throw new ArgumentException();

                    short minValue = short.Parse(m.Groups["A"].Value, NumberStyles.AllowLeadingSign);
                    short maxValue = short.Parse(m.Groups["B"].Value, NumberStyles.AllowLeadingSign);
                    if (minValue >= maxValue) throw new ArgumentException();
                    Source.NominalMinValue = minValue;
                    Source.NominalMaxValue = maxValue;
                }
            }

            /// <summary>
            /// A uint with 32 fractional bits, so 100% would be 2^32 and instead saturates at
            /// uint.MaxValue, just under 100%. Example: 50% stores 2^31 = 2147483648.
            /// </summary>
            [Description("Процент заполнения ШИМ, соответствующий номинальному минимальному значению выходного сигнала."), Order(6), DisplayName("ШИМ мин. выхода"), Browsable(true)]
            [UFNumberFormat("0.####")]
            [TypeConverter(typeof(AltDoubleConverter))]
            public double MinFillFactor
            {
                get { return UFixedToFloat(Source.MinFillFactor, 32) * 100; }
                set { Source.MinFillFactor = FloatToUFixed(value / 100, 32, uint.MaxValue); }
            }

            /// <summary>
            /// Same 32-bit fraction encoding as MinFillFactor.
            /// </summary>
            [Description("Процент заполнения ШИМ, соответствующий номинальному максимальному значению выходного сигнала."), Order(7), DisplayName("ШИМ макс. выхода"), Browsable(true)]
            [UFNumberFormat("0.####")]
            [TypeConverter(typeof(AltDoubleConverter))]
            public double MaxFillFactor
            {
                get { return UFixedToFloat(Source.MaxFillFactor, 32) * 100; }
                set { Source.MaxFillFactor = FloatToUFixed(value / 100, 32, uint.MaxValue); }
            }

            /// <summary>
            /// Finds, by reflection, the ValueIdentifierEnum field whose value equals ValueId and
            /// uses its UFStringEquivalent text as the name. First throws InvalidOperationException
            /// if ValueId matches no field. The null passed for a non-inverted output formats as
            /// empty text. Example: Rms, 80%..100%, 4..20 and inverted give the name, then "80% ..
            /// 100%, 4 .. 20", then the inversion note.
            /// </summary>
            public override string ToString()
            {
                if (Source.ValueId == 0) return "не задействован";

                string
                    valueName = typeof(ValueIdentifierEnum).GetFields(BindingFlags.Public | BindingFlags.Static).
                        First(field => (int)(ValueIdentifierEnum)field.GetValue(null) == Source.ValueId).
                        GetCustomAttributes(typeof(UFStringEquivalentAttribute), false).
                        Select(attr => ((UFStringEquivalentAttribute)attr).Equivalent).
                        FirstOrDefault();                    
                return string.Format("{0} - {1:0.#}% .. {2:0.#}%, {3} .. {4}{5}",
                    valueName,
                    UFixedToFloat(Source.InputMinFactor, 31) * 100,
                    UFixedToFloat(Source.InputMaxFactor, 31) * 100,
                    Source.OutputMinValue, Source.OutputMaxValue,
                    ((Source.Flags & (byte)FlagsEnum.Inversion) == 0) ? null : ", инверсия");
            }
        }

        #endregion

        #region Discrete output properties

        /// <summary>
        /// Bound to Source.DiscreteOuts[0] by UpdateFromSource.
        /// </summary>
        [Description("Дискретный выход 1."), Category(CATEGORY_DISCRETE_OUT), Order(0), DisplayName("Выход 1"), Browsable(true)]
        public DiscreteOutSettingsView DiscreteOut1 { get; private set; }

        /// <summary>
        /// Bound to Source.DiscreteOuts[1] by UpdateFromSource.
        /// </summary>
        [Description( "Дискретный выход 2."), Category(CATEGORY_DISCRETE_OUT), Order(1), DisplayName("Выход 2"), Browsable(true)]
        public DiscreteOutSettingsView DiscreteOut2 { get; private set; }

        /// <summary>
        /// View over a single DiscreteOutSettings entry, rebound by the parent's UpdateFromSource.
        /// </summary>
        [TypeConverter(typeof(OrderedExpandableObjectConverter))]
        public class DiscreteOutSettingsView : ConfigPartView<RmsConverterConfigPage.DiscreteOutSettings>
        {
            /// <summary>
            /// Bits of the discrete output's own Flags byte.
            /// </summary>
            enum FlagsEnum
            {
                Inversion = 1 << 0,
                FlashDisplay = 1 << 1,
            }

            /// <summary>
            /// Bit 0 of the output's Flags; ToString uses it to flip the comparison it shows.
            /// </summary>
            [Description("Инверсия выходного сигнала."), Order(0), DisplayName("Инверсия"), Browsable(true)]
            [UFStringEquivalents("выключена", "включена")]
            [TypeConverter(typeof(AltBooleanConverter))]
            [NotifyParentProperty(true)]
            public bool Inversion
            {
                get{return (Source.Flags & (byte)FlagsEnum.Inversion) != 0;}
                set{this.Source.Flags = (byte)ModifyFlags(this.Source.Flags, (int)FlagsEnum.Inversion, value);}
            }

            /// <summary>
            /// Bit 1 of the output's Flags, changed without touching Inversion.
            /// </summary>
            [Description("Способ индикации активного состояния дискретного выхода."), Order(1), DisplayName("Индикация"), Browsable(true)]
            [UFStringEquivalents("стандартная", "мигание дисплея")]
            [TypeConverter(typeof(AltBooleanConverter))]
            public bool FlashDisplay
            {
                get{return (Source.Flags & (byte)FlagsEnum.FlashDisplay) != 0;}
                set{this.Source.Flags = (byte)ModifyFlags(this.Source.Flags, (int)FlagsEnum.FlashDisplay, value);}
            }

            /// <summary>
            /// Raw byte code; 0 makes ToString report the output as unused.
            /// </summary>
            [Description("Величина, значение которой должно быть представлено дискретным сигналом."), Order(2), DisplayName("Выводимая величина"), Browsable(true)]
            [NotifyParentProperty(true)]
            public ValueIdentifierEnum ValueId
            {
                get{return (ValueIdentifierEnum)Source.ValueId;}
                set{Source.ValueId = (byte)value;}
            }

            /// <summary>
            /// Level is a ushort with 15 fractional bits, so 100% is 32768 and the largest value is
            /// about 199.997%. RangeDelta has 16 fractional bits and stays under 100%; a RangeDelta
            /// of 0 means a single level. Example: "100 ± 2.5" stores Level 32768 and RangeDelta
            /// 1638, while "90" stores 29491 and 0. "100 ± 0" therefore reads back as the single
            /// level "100".
            /// </summary>
            [Description("Уровень или диапазон значений отслеживаемой величины. Задается в процентах он номинального значения выводимой величины. Для задания диапазона значений необходимо ввести два числа (в процентах) через любой разделитель, например: 100 ± 2.5."), Order(3), DisplayName("Уровень/диапазон"), Browsable(true)]
            [StandardStringValues("0", "50", "75", "80", "90", "100", "100 ± 1", "100 ± 2", "100 ± 4", "100 ± 10", "100 ± 20")]
            [TypeConverter(typeof(AltStringConverter))]
            [NotifyParentProperty(true)]
            public string LevelRange
            {
                get
                {
                    return Source.RangeDelta == 0 ?
                        (UFixedToFloat(Source.Level, 15) * 100).ToString("0.##") :
                        string.Format("{0:0.##} ± {1:0.##}",
                            UFixedToFloat(Source.Level, 15) * 100,
                            UFixedToFloat(Source.RangeDelta, 16) * 100);
                }
                set
                {
                    Match m = regexOneOrTwoUnsignedDoubles.Match(value);
                    if (!m.Success) throw new ArgumentException();

                    uint
                        level = FloatToUFixed(StringToDouble(m.Groups["A"].Value) / 100, 15, ushort.MaxValue),
                        rangeDelta = m.Groups["B"].Success ? FloatToUFixed(StringToDouble(m.Groups["B"].Value) / 100, 16, ushort.MaxValue) : 0;
                    Source.Level = (ushort)level;
                    Source.RangeDelta = (ushort)rangeDelta;
                }
            }

            /// <summary>
            /// Same 16-bit fraction encoding as the page-level hysteresis percents.
            /// </summary>
            [Description("Нечувствительность дискретного выхода к изменениям значения выводимой величины. Задается в процентах от номинального значения выводимой величины."), Order(4), DisplayName("Гистерезис по знач."), Browsable(true)]
            [UFNumberFormat("0.###")]
            [TypeConverter(typeof(AltDoubleConverter))]
            public double Hysteresis
            {
                get { return UFixedToFloat(Source.Hysteresis, 16) * 100; }
                set { Source.Hysteresis = (ushort)FloatToUFixed(value / 100, 16, ushort.MaxValue); }
            }

            /// <summary>
            /// Milliseconds stored directly, across the full ushort range.
            /// </summary>
            [Description("Нечувствительность дискретного выхода к изменениям значения выводимой величины в пределах таймаута после перехода выхода в активное состояние. Задается в миллисекундах."), Order(5), DisplayName("Гистерезис по врем. вкл."), Browsable(true)]
            public ushort OnTimeHysteresis
            {
                get { return Source.OnTimeHysteresis; }
                set { Source.OnTimeHysteresis = value; }
            }

            /// <summary>
            /// Milliseconds stored directly, like OnTimeHysteresis.
            /// </summary>
            [Description("Нечувствительность дискретного выхода к изменениям значения выводимой величины в пределах таймаута после перехода выхода в пассивное состояние. Задается в миллисекундах."), Order(6), DisplayName("Гистерезис по врем. выкл."), Browsable(true)]
            public ushort OffTimeHysteresis
            {
                get { return Source.OffTimeHysteresis; }
                set { Source.OffTimeHysteresis = value; }
            }

            /// <summary>
            /// The name lookup is the same reflection search as in AnalogOutSettingsView.ToString,
            /// and it throws the same way for an undefined code. With a single level, Inversion
            /// turns "&gt;" into "&lt;". With a range, the text without inversion shows values
            /// outside level ± delta and the inverted text shows values inside it. Example: level
            /// 100 and delta 2 give bounds of 98% and 102%.
            /// </summary>
            public override string ToString()
            {
                if (Source.ValueId == 0) return "не задействован";

                string
                    valueName = typeof(ValueIdentifierEnum).GetFields(BindingFlags.Public | BindingFlags.Static).
                        First(field => (int)(ValueIdentifierEnum)field.GetValue(null) == Source.ValueId).
                        GetCustomAttributes(typeof(UFStringEquivalentAttribute), false).
                        Select(attr => ((UFStringEquivalentAttribute)attr).Equivalent).
                        FirstOrDefault();                    

                if (Source.RangeDelta == 0)
                {
                    return string.Format("{0} {1} {2:0.#}%",
                        valueName,
                        ((Source.Flags & (byte)FlagsEnum.Inversion) == 0) ? ">" : "<",
                        UFixedToFloat(Source.Level, 15) * 100);
                }
                else
                {
                    double
                        level = UFixedToFloat(Source.Level, 15) * 100,
                        delta = UFixedToFloat(Source.RangeDelta, 16) * 100;

                    return ((Source.Flags & (byte)FlagsEnum.Inversion) == 0) ?
                        string.Format("{0} < {1:0.#}% или {0} > {2:0.#}%", valueName, level - delta, level + delta) :
                        string.Format("{1:0.#}% < {0} < {2:0.#}%", valueName, level - delta, level + delta);
                }
            }
        }

        #endregion

        #region Enumerations

        /// <summary>
        /// Number of digits shown after the decimal point, from 0 to 3.
        /// </summary>
        [TypeConverter(typeof(AltEnumConverter<DotPositionEnum>))]
        public enum DotPositionEnum
        {
            [UFStringEquivalent("только целая часть")]
            DP0 = 0,
            [UFStringEquivalent("0.0")]
            DP1 = 1,
            [UFStringEquivalent("0.00")]
            DP2 = 2,
            [UFStringEquivalent("0.000")]
            DP3 = 3,
        }

        /// <summary>
        /// Each step is a factor of 1000: code n stands for 10^(3n), as the labels show, so the
        /// range runs from 10^-9 to 10^9.
        /// </summary>
        [TypeConverter(typeof(AltEnumConverter<NominalValueExpEnum>))]
        public enum NominalValueExpEnum
        {
            [UFStringEquivalent("10^(-9)")]
            DPM3 = -3,
            [UFStringEquivalent("10^(-6)")]
            DPM2 = -2,
            [UFStringEquivalent("10^(-3)")]
            DPM1 = -1,
            [UFStringEquivalent("1")]
            DP0 = 0,
            [UFStringEquivalent("10^3")]
            DP1 = 1,
            [UFStringEquivalent("10^6")]
            DP2 = 2,
            [UFStringEquivalent("10^9")]
            DP3 = 3,
        }

        /// <summary>
        /// Codes are multiples of 0x10 stored in the PowerId byte.
        /// </summary>
        [TypeConverter(typeof(AltEnumConverter<PowerEnum>))]
        public enum PowerEnum
        {
            [UFStringEquivalent("нестандартное")]
            NonStandard = 0x00,
            [UFStringEquivalent("5ВН: 5В +4/-0.5 пост. тока")]
            Const5VN = 0x10,
            [UFStringEquivalent("12ВН: 12В +6/-3 пост. тока")]
            Const12VN = 0x20,
            [UFStringEquivalent("24ВН: 24В +12/-6 пост. тока")]
            Const24VN = 0x30,
            [UFStringEquivalent("220ВУ: 85..253В перем. тока (50±0.5Гц); 100..265В пост. тока")]
            Universal220VU = 0x40,
            [UFStringEquivalent("230В: 85..253В перем. тока (50±0.5Гц)")]
            Variable230V = 0x50,
        }

        /// <summary>
        /// Raw ScaleType byte codes from 0 to 3.
        /// </summary>
        [TypeConverter(typeof(AltEnumConverter<ScaleTypeEnum>))]
        public enum ScaleTypeEnum
        {
            [UFStringEquivalent("процентная")]
            Percent = 0,
            [UFStringEquivalent("реальная")]
            Input = 1,
            [UFStringEquivalent("заказная")]
            Output = 2,
            [UFStringEquivalent("полная")]
            Full = 3,
        }

        /// <summary>
        /// Code 0 marks an output as unused in both output ToString methods. Those methods also
        /// read the UFStringEquivalent texts here by reflection, so every code stored in ValueId
        /// needs a field in this enum.
        /// </summary>
        [TypeConverter(typeof(AltEnumConverter<ValueIdentifierEnum>))]
        public enum ValueIdentifierEnum
        {
            [UFStringEquivalent("нет")]
            None = 0,
            [UFStringEquivalent("частота")]
            Frequency = 1,
            [UFStringEquivalent("среднеквадр.")]
            Rms = 2,
        }

        #endregion
    }
}
