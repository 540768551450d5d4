using System;
using System.IO;
using System.Text;

namespace SeldeTec.Utility.Serialization.Streaming
{
    /// <summary>
    /// Writes values to a stream in the layout read by <see cref="StreamingReader"/>.
    /// </summary>
    /// <remarks>
    /// <para>The writer adds no header and keeps no buffer: each value goes straight to the stream
    /// at its current position, so the output of several writers can be appended to one stream
    /// and read back value after value. Numbers are little-endian on every machine.</para>
    /// <para>Layout of a value written by <see cref="Write{T}(T)"/>, with T its declared type:</para>
    /// <list type="bullet">
    /// <item>A reference type or a <see cref="Nullable{T}"/> starts with a presence byte, 0 for
    /// null (nothing follows) and 1 otherwise.</item>
    /// <item>A reference type that is neither sealed nor built-in, or any reference type written
    /// with <see cref="SerializationHint.Object"/>, is then followed by the identity of its runtime
    /// type, written by the <see cref="TypeIdentityPolicy"/>.</item>
    /// <item>A built-in type is then written in its fixed layout: int 4 bytes, short 2, bool and
    /// byte 1, DateTime its ticks (8) and kind (1), TimeSpan its ticks (8), Guid its 16 bytes
    /// (<see cref="Guid.ToByteArray"/>), string its UTF-8 byte count (int) and bytes, Uri a bool
    /// (absolute) and its original string, List&lt;string&gt; a count (int) and each item as a
    /// string value with its presence byte.</item>
    /// <item>Any other type is written as the version (Int16) of its registered writer followed
    /// by the contents that writer writes.</item>
    /// </list>
    /// <para>Without a policy the identity is the type's stable name written as a string (no
    /// presence byte); with a <see cref="MappedIdentityPolicy{T}"/> it is the mapped id.</para>
    /// </remarks>
    public class StreamingWriter
    {
        private readonly Stream _stream;
        private readonly TypeIdentityPolicy _policy;
        private readonly byte[] _buffer = new byte[8];

        #region Constructors
        /// <summary>
        /// Creates a writer that identifies types by their stable names.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        public StreamingWriter(Stream stream)
            : this(stream, null)
        {
        }

        /// <summary>
        /// Creates a writer that identifies types through <paramref name="policy"/>.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        /// <param name="policy">The identity policy, or null for stable type names.</param>
        public StreamingWriter(Stream stream, TypeIdentityPolicy policy)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            _stream = stream;
            _policy = policy ?? TypeNameIdentityPolicy.Instance;
        }
        #endregion

        #region Values
        /// <summary>
        /// Writes <paramref name="value"/> as its declared type <typeparamref name="T"/>.
        /// </summary>
        public void Write<T>(T value)
        {
            WriteValue(typeof(T), value, false);
        }

        /// <summary>
        /// Writes <paramref name="value"/> as <typeparamref name="T"/> as the hint says; see
        /// <see cref="SerializationHint"/>.
        /// </summary>
        public void Write<T>(T value, SerializationHint hint)
        {
            WriteValue(typeof(T), value, hint == SerializationHint.Object);
        }

        /// <summary>
        /// Writes the <typeparamref name="T"/> section of <paramref name="value"/>: the version and
        /// contents of T's registered writer, with no presence byte or identity. A subclass's write
        /// delegate calls this for its base class.
        /// </summary>
        public void WriteObjectContents<T>(T value)
        {
            TypeHandlers.GetHandler(typeof(T)).Write(this, value);
        }

        private void WriteValue(Type declared, object value, bool polymorphic)
        {
            Type underlying = Nullable.GetUnderlyingType(declared);
            if (underlying != null || !declared.IsValueType)
            {
                Write(value != null);
                if (value == null)
                    return;
                if (underlying != null)
                    declared = underlying;
            }
            Type type = declared;
            if (TypeHandlers.HasIdentity(declared, polymorphic))
            {
                type = value.GetType();
                _policy.WriteIdentity(this, type);
            }
            TypeHandlers.BuiltIn builtIn = TypeHandlers.GetBuiltIn(type);
            if (builtIn != null)
            {
                builtIn.Write(this, value);
            }
            else
            {
                TypeHandlers.GetHandler(type).Write(this, value);
            }
        }
        #endregion

        #region Basic types
        /// <summary>
        /// Writes an int as 4 bytes.
        /// </summary>
        public void Write(int value)
        {
            for (int i = 0; i < 4; i++)
            {
                _buffer[i] = (byte)(value >> (8 * i));
            }
            _stream.Write(_buffer, 0, 4);
        }

        /// <summary>
        /// Writes a bool as one byte, 1 for true.
        /// </summary>
        public void Write(bool value)
        {
            Write(value ? (byte)1 : (byte)0);
        }

        /// <summary>
        /// Writes one byte.
        /// </summary>
        public void Write(byte value)
        {
            _stream.WriteByte(value);
        }

        /// <summary>
        /// Writes a DateTime as its ticks (8 bytes) followed by its kind (one byte).
        /// </summary>
        public void Write(DateTime value)
        {
            WriteInt64(value.Ticks);
            Write((byte)value.Kind);
        }

        /// <summary>
        /// Writes a TimeSpan as its ticks (8 bytes).
        /// </summary>
        public void Write(TimeSpan value)
        {
            WriteInt64(value.Ticks);
        }

        internal void WriteInt16(short value)
        {
            _buffer[0] = (byte)value;
            _buffer[1] = (byte)(value >> 8);
            _stream.Write(_buffer, 0, 2);
        }

        internal void WriteInt64(long value)
        {
            for (int i = 0; i < 8; i++)
            {
                _buffer[i] = (byte)(value >> (8 * i));
            }
            _stream.Write(_buffer, 0, 8);
        }

        /// <summary>
        /// Writes a string that isn't null: its UTF-8 byte count as an int, then the bytes.
        /// </summary>
        internal void WriteString(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            Write(bytes.Length);
            WriteBytes(bytes);
        }

        internal void WriteBytes(byte[] bytes)
        {
            _stream.Write(bytes, 0, bytes.Length);
        }
        #endregion
    }
}
