/*
 * Recognizes Modbus RTU packets in a byte list by trying an ordered list of packet types. Adding a
 * type to PacketTypes finds its static TryParseLength and TryParse by reflection, wraps them in
 * delegates and builds a template instance; the private parsers list is kept at the same index as
 * each type through the collection's Clearing and Changing events. Parse tries the types in list
 * order and returns the first template that both steps accept, so registration order sets
 * priority.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using MyLib.Collections;

namespace MyLib.SerialIO.ModbusRtu
{
    public class ModbusRtuParser
    {
        /// <summary>
        /// Matches each packet type's static TryParseLength: a success flag plus the packet length
        /// counted from startIndex.
        /// </summary>
        private delegate bool TryParseLengthDelegate(IList<byte> bytes, int startIndex, out int length);

        /// <summary>
        /// Matches each packet type's static TryParse, which fills target from bytes starting at
        /// startIndex over length bytes.
        /// </summary>
        private delegate bool TryParseDelegate(IList<byte> bytes, int startIndex, int length, ModbusRtuPacketBase target);

        public Collection<PacketType> PacketTypes { get { return this.packetTypes; } }

        /// <summary>
        /// Its events keep parsers aligned index for index with this list, which Parse relies on.
        /// </summary>
        private ControlledCollection<PacketType> packetTypes = new ControlledCollection<PacketType>();
        private List<PacketParser> parsers = new List<PacketParser>();

        public ModbusRtuParser()
        {
            this.packetTypes.Clearing += packetTypes_Clearing;
            this.packetTypes.Changing += packetTypes_Changing;
        }

        private void packetTypes_Clearing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clearing all types also drops every cached parser.
            this.parsers.Clear();
        }

        private void packetTypes_Changing(object sender, CollectionChangingEventArgs<PacketType> e)
        {
            switch (e.Action)
            {
                case ChangeAction.Remove:
                    this.parsers.RemoveAt(e.Index);
                    break;

                case ChangeAction.Insert:
                    // Types outside the ModbusRtuPacketBase hierarchy are rejected before anything
                    // is added.
                    if (!e.NewItem.Type.IsSubclassOf(typeof(ModbusRtuPacketBase)))
                        throw new ArgumentException();

                    // The constructor is looked up by the runtime type of each stored parameter,
                    // so every parameter must be non-null; with DefaultParameters the
                    // parameterless constructor is used.
                    Type[] paramTypes = new Type[e.NewItem.Parameters.Length];
                    for (int i = 0; i < paramTypes.Length; i++)
                    {
                        paramTypes[i] = e.NewItem.Parameters[i].GetType();
                    }

                    MethodInfo parseLengthMethod, parseMethod;
                    // FlattenHierarchy lets static methods declared on a base class be found
                    // through a subclass type. The custom binder returns the first candidate
                    // unchecked, so the by-ref out int of TryParseLength need not equal the plain
                    // int listed here.
                    parseLengthMethod = e.NewItem.Type.GetMethod("TryParseLength", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy,
                        TryParseDelegateBinder.Default, new[] { typeof(IList<byte>), typeof(int), typeof(int) }, null);
                    parseMethod = e.NewItem.Type.GetMethod("TryParse", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy,
                        TryParseDelegateBinder.Default, new[] { typeof(IList<byte>), typeof(int), typeof(int), typeof(ModbusRtuPacketBase) }, null);

                    PacketParser packetParser = new PacketParser();
                    packetParser.Constructor = e.NewItem.Type.GetConstructor(paramTypes);
                    // The template is built now, so a failing constructor throws from Add rather
                    // than from Parse.
                    packetParser.Template = (ModbusRtuPacketBase)packetParser.Constructor.Invoke(e.NewItem.Parameters);
                    packetParser.LengthParser = (TryParseLengthDelegate)Delegate.CreateDelegate(typeof(TryParseLengthDelegate), parseLengthMethod);
                    packetParser.Parser = (TryParseDelegate)Delegate.CreateDelegate(typeof(TryParseDelegate), parseMethod);

                    this.parsers.Insert(e.Index, packetParser);
                    break;

                // Replacing an item through the indexer is refused; remove it and insert the new
                // one instead.
                case ChangeAction.Set:
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Parses a ModbusRtu packet in the byte array
        /// </summary>
        public ModbusRtuPacketBase Parse(IList<byte> bytes, int startIndex, out int length)
        {
            length = 0;

            for (int i = 0; i < this.packetTypes.Count; i++)
            {
                int packetLength;

                // Parse the length of the packet of the current type
                if (this.parsers[i].LengthParser(bytes, startIndex, out packetLength))
                {
                    // Parsing the length was successfull
                    ModbusRtuPacketBase target = this.parsers[i].Template;

                    // The template is filled in place; if this fails, it is kept for later calls
                    // and the loop continues without changing length.
                    if (this.parsers[i].Parser(bytes, startIndex, packetLength, target))
                    {
                        // Recreate the template and returns the parsed packet
                        this.parsers[i].Template = (ModbusRtuPacketBase)this.parsers[i].Constructor.Invoke(this.packetTypes[i].Parameters);

                        length = packetLength;
                        // The returned object is no longer the template, which was replaced just
                        // above, so later parses do not overwrite it.
                        return target;
                    }
                }
                else if (length < packetLength)
                {
                    // A failed length parse can still report a length, and the largest one is
                    // returned alongside null; for example, a read request whose buffer lacks its
                    // last bytes reports its full size.
                    length = packetLength;
                }
            }

            return null;
        }

        /// <summary>
        /// Registers the request types in this order; calling this twice adds duplicates that the
        /// first copies always shadow in Parse.
        /// </summary>
        public void AddDefaultRequests()
        {
            this.packetTypes.Add(new PacketType(typeof(ReadCoilsRequest)));
            this.packetTypes.Add(new PacketType(typeof(ReadDiscreteInputsRequest)));
            this.packetTypes.Add(new PacketType(typeof(ReadHoldingRegistersRequest)));
            this.packetTypes.Add(new PacketType(typeof(ReadInputRegistersRequest)));
            this.packetTypes.Add(new PacketType(typeof(WriteSingleCoilRequest)));
            this.packetTypes.Add(new PacketType(typeof(WriteSingleRegisterRequest)));
            this.packetTypes.Add(new PacketType(typeof(WriteMultipleCoilsRequest)));
            this.packetTypes.Add(new PacketType(typeof(WriteMultipleRegistersRequest)));
            this.packetTypes.Add(new PacketType(typeof(ReadFileRecordRequest)));
            this.packetTypes.Add(new PacketType(typeof(WriteFileRecordRequest)));
            this.packetTypes.Add(new PacketType(typeof(ReportSlaveIDRequest)));
        }

        /// <summary>
        /// Registers the response types; ErrorResponse comes last, so every other response type is
        /// tried before it.
        /// </summary>
        public void AddDefaultResponses()
        {
            this.PacketTypes.Add(new PacketType(typeof(ReadCoilsResponse)));
            this.PacketTypes.Add(new PacketType(typeof(ReadDiscreteInputsResponse)));
            this.PacketTypes.Add(new PacketType(typeof(ReadHoldingRegistersResponse)));
            this.PacketTypes.Add(new PacketType(typeof(ReadInputRegistersResponse)));
            this.PacketTypes.Add(new PacketType(typeof(WriteSingleCoilResponse)));
            this.PacketTypes.Add(new PacketType(typeof(WriteSingleRegisterResponse)));
            this.PacketTypes.Add(new PacketType(typeof(WriteMultipleCoilsResponse)));
            this.PacketTypes.Add(new PacketType(typeof(WriteMultipleRegistersResponse)));
            this.PacketTypes.Add(new PacketType(typeof(ReadFileRecordResponse)));
            this.PacketTypes.Add(new PacketType(typeof(WriteFileRecordResponse)));
            this.PacketTypes.Add(new PacketType(typeof(ErrorResponse)));
        }

        /// <summary>
        /// Binder for the method lookups above: SelectMethod ignores the requested types and
        /// returns the first candidate, and every other member throws NotSupportedException.
        /// </summary>
        private class TryParseDelegateBinder : Binder
        {
            public override MethodBase SelectMethod(BindingFlags bindingAttr, MethodBase[] match, Type[] types, ParameterModifier[] modifiers)
            {
                return match[0];
            }

            public static TryParseDelegateBinder Default = new TryParseDelegateBinder();

            #region Not used stuff

            public override FieldInfo BindToField(BindingFlags bindingAttr, FieldInfo[] match, object value, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }

            public override MethodBase BindToMethod(BindingFlags bindingAttr, MethodBase[] match, ref object[] args, ParameterModifier[] modifiers, System.Globalization.CultureInfo culture, string[] names, out object state)
            {
                throw new NotSupportedException();
            }

            public override object ChangeType(object value, Type type, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }

            public override void ReorderArgumentArray(ref object[] args, object state)
            {
                throw new NotSupportedException();
            }

            public override PropertyInfo SelectProperty(BindingFlags bindingAttr, PropertyInfo[] match, Type returnType, Type[] indexes, ParameterModifier[] modifiers)
            {
                throw new NotSupportedException();
            }

            #endregion
        }

        /// <summary>
        /// A packet type plus the arguments passed to its constructor each time a template is
        /// built.
        /// </summary>
        public struct PacketType
        {
            /// <summary>
            /// Shared empty argument list for types built with a parameterless constructor.
            /// </summary>
            public static object[] DefaultParameters = new object[0];

            public PacketType(Type type)
            {
                Type = type;
                Parameters = DefaultParameters;
            }

            public PacketType(Type type, params object[] parameters)
            {
                Type = type;
                Parameters = parameters;
            }

            public Type Type;
            public object[] Parameters;
        }

        /// <summary>
        /// Per-type cache holding the constructor, its current template and delegates to the two
        /// static parse methods.
        /// </summary>
        private class PacketParser
        {
            public System.Reflection.ConstructorInfo Constructor { get; set; }

            public ModbusRtuPacketBase Template { get; set; }

            public TryParseLengthDelegate LengthParser { get; set; }

            public TryParseDelegate Parser { get; set; }
        }
    }
}
