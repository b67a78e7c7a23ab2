// Stand-in replacement for the Lextm.SharpSnmpLib package, which NuGet does not serve here.
// It holds only the members ElnoNia calls (Common.cs, uio/SnmpOverHttp.cs) and does the real work:
// BER encoding of SNMP v2c get and set requests and parsing of the messages a device sends back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    /// <summary>SNMP protocol version; the value is the one sent on the wire.</summary>
    public enum VersionCode
    {
        V1 = 0,
        V2 = 1
    }

    /// <summary>A value that can stand in a variable binding.</summary>
    public interface ISnmpData
    {
        /// <summary>BER encoding, tag and length included.</summary>
        byte[] ToBytes();
    }

    /// <summary>INTEGER (tag 0x02).</summary>
    public sealed class Integer32 : ISnmpData
    {
        private readonly int _value;

        public Integer32(int value)
        {
            _value = value;
        }

        public byte[] ToBytes()
        {
            return Ber.Encode(Ber.Integer, Ber.IntegerContent(_value));
        }

        public override string ToString()
        {
            return _value.ToString();
        }
    }

    /// <summary>OCTET STRING (tag 0x04), text kept as UTF-8.</summary>
    public sealed class OctetString : ISnmpData
    {
        private readonly byte[] _raw;

        public OctetString(string content)
        {
            _raw = Encoding.UTF8.GetBytes(content ?? string.Empty);
        }

        internal OctetString(byte[] raw)
        {
            _raw = raw;
        }

        public byte[] ToBytes()
        {
            return Ber.Encode(Ber.OctetString, _raw);
        }

        public override string ToString()
        {
            return Encoding.UTF8.GetString(_raw);
        }
    }

    /// <summary>NULL (tag 0x05), the value of a binding in a get request.</summary>
    public sealed class Null : ISnmpData
    {
        public byte[] ToBytes()
        {
            return Ber.Encode(Ber.Null, new byte[0]);
        }

        public override string ToString()
        {
            return "Null";
        }
    }

    /// <summary>OBJECT IDENTIFIER (tag 0x06) in dotted form.</summary>
    public sealed class ObjectIdentifier : ISnmpData
    {
        private readonly uint[] _arcs;

        public ObjectIdentifier(string text)
        {
            _arcs = text.Trim('.').Split('.').Select(uint.Parse).ToArray();
            if (_arcs.Length < 2)
            {
                throw new ArgumentException("an object identifier needs at least two arcs", nameof(text));
            }
        }

        internal ObjectIdentifier(uint[] arcs)
        {
            _arcs = arcs;
        }

        public byte[] ToBytes()
        {
            var content = new List<byte> { (byte)(_arcs[0] * 40 + _arcs[1]) };
            for (int i = 2; i < _arcs.Length; i++)
            {
                uint arc = _arcs[i];
                var groups = new Stack<byte>();
                groups.Push((byte)(arc & 0x7F));
                while ((arc >>= 7) != 0)
                {
                    groups.Push((byte)(0x80 | (arc & 0x7F)));
                }
                content.AddRange(groups);
            }
            return Ber.Encode(Ber.ObjectIdentifier, content.ToArray());
        }

        public override string ToString()
        {
            return string.Join(".", _arcs);
        }
    }

    /// <summary>A value of a type this replacement does not model, kept as its tag and bytes
    /// (for example noSuchObject, 0x80, in a v2c response).</summary>
    internal sealed class OtherData : ISnmpData
    {
        private readonly byte _tag;
        private readonly byte[] _content;

        internal OtherData(byte tag, byte[] content)
        {
            _tag = tag;
            _content = content;
        }

        public byte[] ToBytes()
        {
            return Ber.Encode(_tag, _content);
        }

        public override string ToString()
        {
            return BitConverter.ToString(_content);
        }
    }

    /// <summary>A variable binding: an object identifier and its value.</summary>
    public sealed class Variable
    {
        public Variable(ObjectIdentifier id) : this(id, new Null())
        {
        }

        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id;
            Data = data;
        }

        public ObjectIdentifier Id { get; }

        public ISnmpData Data { get; }
    }

    /// <summary>BER tags, lengths and the reading of a value back from its bytes.</summary>
    internal static class Ber
    {
        internal const byte Integer = 0x02;
        internal const byte OctetString = 0x04;
        internal const byte Null = 0x05;
        internal const byte ObjectIdentifier = 0x06;
        internal const byte Sequence = 0x30;

        internal static byte[] Encode(byte tag, byte[] content)
        {
            var bytes = new List<byte> { tag };
            if (content.Length < 0x80)
            {
                bytes.Add((byte)content.Length);
            }
            else
            {
                byte[] length = BitConverter.GetBytes(content.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                bytes.Add((byte)(0x80 | length.Length));
                bytes.AddRange(length);
            }
            bytes.AddRange(content);
            return bytes.ToArray();
        }

        internal static byte[] IntegerContent(int value)
        {
            byte[] bytes = BitConverter.GetBytes(value).Reverse().ToArray();
            int start = 0;
            // Drop leading bytes that only repeat the sign of the next one.
            while (start < 3 && ((bytes[start] == 0x00 && (bytes[start + 1] & 0x80) == 0) || (bytes[start] == 0xFF && (bytes[start + 1] & 0x80) != 0)))
            {
                start++;
            }
            return bytes.Skip(start).ToArray();
        }

        /// <summary>Reads one tag-length-value at the reader's position.</summary>
        internal static byte[] Read(BinaryReader reader, out byte tag)
        {
            tag = reader.ReadByte();
            int length = reader.ReadByte();
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | reader.ReadByte();
                }
            }
            byte[] content = reader.ReadBytes(length);
            if (content.Length != length)
            {
                throw new EndOfStreamException("truncated BER value");
            }
            return content;
        }

        internal static byte[] Read(BinaryReader reader, byte expectedTag)
        {
            byte tag;
            byte[] content = Read(reader, out tag);
            if (tag != expectedTag)
            {
                throw new InvalidDataException(string.Format("BER tag 0x{0:X2} where 0x{1:X2} was expected", tag, expectedTag));
            }
            return content;
        }

        internal static int ToInt32(byte[] content)
        {
            int value = (content.Length > 0 && (content[0] & 0x80) != 0) ? -1 : 0;
            foreach (byte b in content)
            {
                value = (value << 8) | b;
            }
            return value;
        }

        internal static ISnmpData ToData(byte tag, byte[] content)
        {
            switch (tag)
            {
                case Integer:
                    return new Integer32(ToInt32(content));
                case OctetString:
                    return new SharpSnmpLib.OctetString(content);
                case Null:
                    return new SharpSnmpLib.Null();
                case ObjectIdentifier:
                    var arcs = new List<uint> { (uint)(content[0] / 40), (uint)(content[0] % 40) };
                    uint arc = 0;
                    for (int i = 1; i < content.Length; i++)
                    {
                        arc = (arc << 7) | (uint)(content[i] & 0x7F);
                        if ((content[i] & 0x80) == 0)
                        {
                            arcs.Add(arc);
                            arc = 0;
                        }
                    }
                    return new SharpSnmpLib.ObjectIdentifier(arcs.ToArray());
                default:
                    return new OtherData(tag, content);
            }
        }
    }
}

namespace Lextm.SharpSnmpLib.Security
{
    /// <summary>The v3 users known to the parser. v2c messages carry a community string instead,
    /// so an empty registry is all they need.</summary>
    public sealed class UserRegistry
    {
    }
}

namespace Lextm.SharpSnmpLib.Messaging
{
    /// <summary>An SNMP message that can be sent as bytes.</summary>
    public interface ISnmpMessage
    {
        byte[] ToBytes();
    }

    /// <summary>
    /// Message ::= SEQUENCE { version INTEGER, community OCTET STRING, pdu }, where
    /// pdu ::= [type] { request-id, error-status, error-index, SEQUENCE OF { name, value } }.
    /// </summary>
    public abstract class SnmpMessage : ISnmpMessage
    {
        private readonly byte _pduType;

        private readonly int _requestId;
        private readonly VersionCode _version;
        private readonly OctetString _community;
        private readonly int _errorStatus;
        private readonly int _errorIndex;

        internal SnmpMessage(byte pduType, int requestId, VersionCode version, OctetString community, IList<Variable> variables, int errorStatus, int errorIndex)
        {
            _pduType = pduType;
            _requestId = requestId;
            _version = version;
            _community = community;
            VariableList = variables;
            _errorStatus = errorStatus;
            _errorIndex = errorIndex;
        }

        internal IList<Variable> VariableList { get; }

        public byte[] ToBytes()
        {
            var bindings = new List<byte>();
            foreach (Variable variable in VariableList)
            {
                bindings.AddRange(Ber.Encode(Ber.Sequence, variable.Id.ToBytes().Concat(variable.Data.ToBytes()).ToArray()));
            }
            byte[] pdu = Ber.Encode(_pduType, new Integer32(_requestId).ToBytes()
                .Concat(new Integer32(_errorStatus).ToBytes())
                .Concat(new Integer32(_errorIndex).ToBytes())
                .Concat(Ber.Encode(Ber.Sequence, bindings.ToArray())).ToArray());
            return Ber.Encode(Ber.Sequence, new Integer32((int)_version).ToBytes().Concat(_community.ToBytes()).Concat(pdu).ToArray());
        }
    }

    /// <summary>GetRequest-PDU (tag 0xA0).</summary>
    public sealed class GetRequestMessage : SnmpMessage
    {
        internal const byte PduType = 0xA0;

        public GetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(PduType, requestId, version, community, variables, 0, 0)
        {
        }
    }

    /// <summary>SetRequest-PDU (tag 0xA3).</summary>
    public sealed class SetRequestMessage : SnmpMessage
    {
        internal const byte PduType = 0xA3;

        public SetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(PduType, requestId, version, community, variables, 0, 0)
        {
        }
    }

    /// <summary>Response-PDU (tag 0xA2), as a device answers a get or a set.</summary>
    public sealed class ResponseMessage : SnmpMessage
    {
        internal const byte PduType = 0xA2;

        internal ResponseMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables, int errorStatus, int errorIndex)
            : base(PduType, requestId, version, community, variables, errorStatus, errorIndex)
        {
        }
    }

    public static class SnmpMessageExtension
    {
        /// <summary>The variable bindings a message carries.</summary>
        public static IList<Variable> Variables(this ISnmpMessage message)
        {
            return ((SnmpMessage)message).VariableList;
        }
    }

    public static class MessageFactory
    {
        /// <summary>
        /// Parses every message in the buffer, one after another. A buffer that is not a
        /// well-formed v1/v2c message throws.
        /// </summary>
        public static IList<ISnmpMessage> ParseMessages(byte[] buffer, Security.UserRegistry registry)
        {
            var messages = new List<ISnmpMessage>();
            using (var reader = new BinaryReader(new MemoryStream(buffer)))
            {
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    messages.Add(ParseMessage(Ber.Read(reader, Ber.Sequence)));
                }
            }
            return messages;
        }

        private static ISnmpMessage ParseMessage(byte[] content)
        {
            using (var reader = new BinaryReader(new MemoryStream(content)))
            {
                var version = (VersionCode)Ber.ToInt32(Ber.Read(reader, Ber.Integer));
                var community = new OctetString(Ber.Read(reader, Ber.OctetString));
                byte pduType;
                byte[] pdu = Ber.Read(reader, out pduType);
                using (var pduReader = new BinaryReader(new MemoryStream(pdu)))
                {
                    int requestId = Ber.ToInt32(Ber.Read(pduReader, Ber.Integer));
                    int errorStatus = Ber.ToInt32(Ber.Read(pduReader, Ber.Integer));
                    int errorIndex = Ber.ToInt32(Ber.Read(pduReader, Ber.Integer));
                    var variables = new List<Variable>();
                    using (var listReader = new BinaryReader(new MemoryStream(Ber.Read(pduReader, Ber.Sequence))))
                    {
                        while (listReader.BaseStream.Position < listReader.BaseStream.Length)
                        {
                            using (var bindingReader = new BinaryReader(new MemoryStream(Ber.Read(listReader, Ber.Sequence))))
                            {
                                var id = (ObjectIdentifier)Ber.ToData(Ber.ObjectIdentifier, Ber.Read(bindingReader, Ber.ObjectIdentifier));
                                byte tag;
                                byte[] value = Ber.Read(bindingReader, out tag);
                                variables.Add(new Variable(id, Ber.ToData(tag, value)));
                            }
                        }
                    }
                    switch (pduType)
                    {
                        case GetRequestMessage.PduType:
                            return new GetRequestMessage(requestId, version, community, variables);
                        case SetRequestMessage.PduType:
                            return new SetRequestMessage(requestId, version, community, variables);
                        case ResponseMessage.PduType:
                            return new ResponseMessage(requestId, version, community, variables, errorStatus, errorIndex);
                        default:
                            throw new InvalidDataException(string.Format("unsupported PDU type 0x{0:X2}", pduType));
                    }
                }
            }
        }
    }
}
