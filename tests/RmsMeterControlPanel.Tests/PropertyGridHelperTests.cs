/*
 * Checks the PropertyGrid helper converters the way a grid uses them. Properties are read through
 * TypeDescriptor, and their TypeConverter attributes choose the converter. A small context passes
 * the property descriptor, so each converter can find the format, length or string attributes
 * beside it. Other cases cover property ordering and the wrapper view that shows chosen properties
 * of a target object.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using MyLib.PropertyGrid;
using MyLib.PropertyGrid.Attributes;
using MyLib.PropertyGrid.Converters;
using Xunit;

namespace RmsMeterControlPanel.Tests
{
    // Converters and wrappers the PropertyGrid uses, driven through TypeDescriptor.
    public class PropertyGridHelperTests
    {
        /// <summary>
        /// Other has no equivalent string, so it is shown and parsed by its name.
        /// </summary>
        public enum Mode { [UFStringEquivalent("выкл")] Off, [UFStringEquivalent("вкл")] On, Other }

        /// <summary>
        /// Each property pairs a converter with the attribute that converter reads; Plain has no
        /// number format, so it gets the default text.
        /// </summary>
        public class Sample
        {
            [TypeConverter(typeof(AltDoubleConverter)), UFNumberFormat("0.000")] public double D { get; set; }
            [TypeConverter(typeof(AltDoubleConverter))] public double Plain { get; set; }
            [TypeConverter(typeof(AltSingleConverter)), UFNumberFormat("0.0")] public float F { get; set; }
            [TypeConverter(typeof(HexByteConverter))] public byte B { get; set; }
            [TypeConverter(typeof(HexUInt16Converter))] public ushort W { get; set; }
            [TypeConverter(typeof(HexUInt64Converter))] public ulong Q { get; set; }
            [TypeConverter(typeof(RestrictedStringConverter)), MaxLength(4)] public string S { get; set; }
            [TypeConverter(typeof(AltBooleanConverter)), UFStringEquivalents("нет", "да")] public bool Flag { get; set; }
            [TypeConverter(typeof(AltEnumConverter<Mode>))] public Mode M { get; set; }
            [TypeConverter(typeof(AltStringConverter)), StandardStringValues("0 .. 5", "4 .. 20")] public string Range { get; set; }
        }

        /// <summary>
        /// Properties with an Order attribute come first in ascending order, then the rest by name.
        /// </summary>
        public class Ordered
        {
            public int beta { get; set; }
            [Order(2)] public int Zed { get; set; }
            public int Alpha { get; set; }
            [Order(1)] public int Yan { get; set; }
        }

        public class Inner
        {
            [Description("первое")] public int A { get; set; }
            public int B { get; set; }
            /// <summary>
            /// Order 1 here decides where C shows up in the wrapper below.
            /// </summary>
            [Order(1)] public int C { get; set; }
        }

        /// <summary>
        /// Only C and A of Inner are exposed, next to the wrapper's own Title.
        /// </summary>
        [TypeConverter(typeof(WrappedObjectConverter)), WrappedProperties("C", "A")]
        public class InnerView : GenericWrappedObjectView<Inner>
        {
            [Order(5), CopyAttributes(typeof(Inner), "A")] public string Title { get; set; }
        }

        /// <summary>
        /// A minimal context carrying only the instance and the property descriptor. Container and
        /// services are null, and OnComponentChanging always allows the change.
        /// </summary>
        class Context : ITypeDescriptorContext
        {
            public Context(object instance, PropertyDescriptor descriptor) { Instance = instance; PropertyDescriptor = descriptor; }
            public IContainer Container { get { return null; } }
            public object Instance { get; private set; }
            public PropertyDescriptor PropertyDescriptor { get; private set; }
            public bool OnComponentChanging() { return true; }
            public void OnComponentChanged() { }
            public object GetService(Type serviceType) { return null; }
        }

        /// <summary>
        /// The converters read only attributes, so one shared instance serves all tests.
        /// </summary>
        static readonly Sample Item = new Sample();

        static TypeConverter Converter(string name, out Context context)
        {
            // pd.Converter is built from the property's TypeConverter attribute, so it is the
            // converter under test, not the default for the type.
            PropertyDescriptor pd = TypeDescriptor.GetProperties(Item)[name];
            context = new Context(Item, pd);
            return pd.Converter;
        }

        static object From(string name, string text, string culture = "")
        {
            Context context;
            // The culture is passed to the converter explicitly; an empty name gives the invariant
            // culture.
            return Converter(name, out context).ConvertFrom(context, new CultureInfo(culture), text);
        }

        static string To(string name, object value)
        {
            Context context;
            return (string)Converter(name, out context).ConvertTo(context, CultureInfo.InvariantCulture, value, typeof(string));
        }

        /// <summary>
        /// A comma under the invariant culture and a point under ru-RU are each the separator that
        /// culture does not use, and both still give 1.5.
        /// </summary>
        [Theory]
        [InlineData("D", "1,5", "", 1.5)]
        [InlineData("D", "1.5", "ru-RU", 1.5)]
        [InlineData("D", "-2,25", "ru-RU", -2.25)]
        [InlineData("F", "1.5", "ru-RU", 1.5)]
        public void AltNumbersAcceptEitherSeparator(string name, string text, string culture, double expected)
        {
            Assert.Equal(expected, Convert.ToDouble(From(name, text, culture)));
        }

        [Fact]
        public void AltNumbersHonourNumberFormat()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            // The thread culture is fixed too, so the expected point does not depend on the
            // machine.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal("1.500", To("D", 1.5));
                Assert.Equal("1.5", To("Plain", 1.5));
                // The float format "0.0" rounds 2.26 to 2.3.
                Assert.Equal("2.3", To("F", 2.26f));
                // Without a context there is no attribute to read, so the plain text is given.
                Assert.Equal("2.26", new AltSingleConverter().ConvertToString(2.26f));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        /// <summary>
        /// Digits are padded to the size of the type, two per byte: 2 for byte, 4 for ushort and 16
        /// for ulong.
        /// </summary>
        [Theory]
        [InlineData("B", (byte)10, "0x0A")]
        [InlineData("W", (ushort)255, "0x00FF")]
        [InlineData("Q", 0x1234UL, "0x0000000000001234")]
        public void HexConvertersFormatWithPrefixAndParseItBack(string name, object value, string text)
        {
            Assert.Equal(text, To(name, value));
            Assert.Equal(value, From(name, text));
            // Parsing also accepts lower-case digits without the prefix and with spaces around
            // them, and an upper-case 0X prefix.
            Assert.Equal(value, From(name, " " + text.Substring(2).ToLower() + " "));
            Assert.Equal(value, From(name, "0X" + text.Substring(2)));
        }

        /// <summary>
        /// Text longer than the MaxLength of 4 is cut, and shorter text is kept as is.
        /// </summary>
        [Theory]
        [InlineData("abcdef", "abcd")]
        [InlineData("abcd", "abcd")]
        [InlineData("ab", "ab")]
        public void RestrictedStringIsCutToMaxLength(string text, string expected)
        {
            Assert.Equal(expected, From("S", text));
        }

        [Fact]
        public void AltBooleanEnumAndStandardStringsUseTheirAttributes()
        {
            Assert.Equal("да", To("Flag", true));
            Assert.Equal("нет", To("Flag", false));
            Assert.Equal(true, From("Flag", " да "));
            Assert.Equal(false, From("Flag", "нет"));
            // "True" matches neither attribute string, so BooleanConverter parses it.
            Assert.Equal(true, From("Flag", "True"));

            Assert.Equal("вкл", To("M", Mode.On));
            Assert.Equal("Other", To("M", Mode.Other));
            Assert.Equal(Mode.Off, From("M", "выкл"));
            Assert.Equal(Mode.Other, From("M", "Other"));

            // The standard values come from the StandardStringValues attribute. They are not
            // exclusive, so any other text can still be typed.
            Context context;
            TypeConverter range = Converter("Range", out context);
            Assert.True(range.GetStandardValuesSupported(context));
            Assert.False(range.GetStandardValuesExclusive(context));
            Assert.Equal(new[] { "0 .. 5", "4 .. 20" }, range.GetStandardValues(context).Cast<string>());
        }

        [Fact]
        public void OrderedConverterPutsOrderedPropertiesFirst()
        {
            // A null context is enough here, since the ordering comes from the attributes on the
            // object's type.
            var props = new OrderedExpandableObjectConverter().GetProperties(null, new Ordered(), null);
            Assert.Equal(new[] { "Yan", "Zed", "Alpha", "beta" }, props.Cast<PropertyDescriptor>().Select(p => p.Name));
        }

        [Fact]
        public void WrappedConverterShowsNamedPropertiesOfTheTarget()
        {
            // A wrapper with no target yet shows only its own properties, and the converter,
            // shared by the type, does not keep them for a wrapper that has one.
            var empty = new InnerView();
            Assert.Equal(new[] { "Title" }, TypeDescriptor.GetConverter(empty)
                .GetProperties(null, empty, new Attribute[] { BrowsableAttribute.Yes }).Cast<PropertyDescriptor>().Select(p => p.Name));

            var view = new InnerView { Target = new Inner { A = 1, B = 2, C = 3 } };
            PropertyDescriptorCollection props = TypeDescriptor.GetConverter(view)
                .GetProperties(null, view, new Attribute[] { BrowsableAttribute.Yes });

            // C comes first by its order 1 from Inner, Title next with order 5, and A, which has
            // no order, last. B is not listed in WrappedProperties and is hidden.
            Assert.Equal(new[] { "C", "Title", "A" }, props.Cast<PropertyDescriptor>().Select(p => p.Name));
            Assert.Equal(3, props["C"].GetValue(view));
            // Setting a wrapped property writes through to the target object.
            props["A"].SetValue(view, 7);
            Assert.Equal(7, view.Target.A);
            // Title takes the attributes of Inner.A in place of CopyAttributes.
            Assert.Equal("первое", props["Title"].Description);
            Assert.Null(props["Title"].Attributes[typeof(CopyAttributesAttribute)]);
        }
    }
}
