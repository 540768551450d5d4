using System;
using System.IO;
using System.Text;

namespace SeldeTec.Utility.Serialization.Streaming
{
    /// <summary>
    /// Reads values written by <see cref="StreamingWriter"/>; the layout is described there.
    /// </summary>
    /// <remarks>
    /// The reader reads exactly the bytes of each value and never ahead, so the stream's position
    /// is at the next value after each read.
    /// </remarks>
    public class StreamingReader
    {
        private readonly Stream _stream;
        private readonly TypeIdentityPolicy _policy;
        private readonly byte[] _buffer = new byte[8];

        #region Constructors
        /// <summary>
        /// Creates a reader for a stream whose types are identified by their stable names.
        /// </summary>
        /// <param name="stream">The stream to read from.</param>
        public StreamingReader(Stream stream)
            : this(stream, null)
        {
        }

        /// <summary>
        /// Creates a reader for a stream whose types are identified through
        /// <paramref name="policy"/>.
        /// </summary>
        /// <param name="stream">The stream to read from.</param>
        /// <param name="policy">The identity policy, or null for stable type names.</param>
        public StreamingReader(Stream stream, TypeIdentityPolicy policy)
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
        /// Reads a value written as <typeparamref name="T"/>. For a registered type the read
        /// delegate of the version in the stream is called with a null object, and what it builds
        /// is returned; a value written as a non-sealed type comes back as its runtime type.
        /// </summary>
        public T Read<T>()
        {
            return (T)ReadValue(typeof(T), false);
        }

        /// <summary>
        /// Reads a value written as <typeparamref name="T"/> with the same hint.
        /// </summary>
        public T Read<T>(SerializationHint hint)
        {
            return (T)ReadValue(typeof(T), hint == SerializationHint.Object);
        }

        /// <summary>
        /// Reads a <typeparamref name="T"/> section written by
        /// <see cref="StreamingWriter.WriteObjectContents{T}"/> into <paramref name="o"/>: the read
        /// delegate of the version in the stream fills it, and its return value is ignored.
        /// </summary>
        public void ReadIntoObjectContents<T>(object o)
        {
            TypeHandlers.GetHandler(typeof(T)).Read(this, o);
        }

        private object ReadValue(Type declared, bool polymorphic)
        {
            Type underlying = Nullable.GetUnderlyingType(declared);
            if (underlying != null || !declared.IsValueType)
            {
                if (!ReadBool())
                    return null;
                if (underlying != null)
                    declared = underlying;
            }
            Type type = declared;
            if (TypeHandlers.HasIdentity(declared, polymorphic))
            {
                type = _policy.ReadIdentity(this);
                if (!declared.IsAssignableFrom(type))
                {
                    throw new InvalidDataException(String.Format("The stream holds a {0} where a {1} is expected.", type, declared));
                }
            }
            TypeHandlers.BuiltIn builtIn = TypeHandlers.GetBuiltIn(type);
            if (builtIn != null)
            {
                return builtIn.Read(this);
            }
            return TypeHandlers.GetHandler(type).Read(this, null);
        }
        #endregion

        #region Basic types
        /// <summary>
        /// Reads an int written by <see cref="StreamingWriter.Write(int)"/>.
        /// </summary>
        public int ReadInt()
        {
            Fill(4);
            return _buffer[0] | (_buffer[1] << 8) | (_buffer[2] << 16) | (_buffer[3] << 24);
        }

        /// <summary>
        /// Reads a bool written by <see cref="StreamingWriter.Write(bool)"/>.
        /// </summary>
        public bool ReadBool()
        {
            return ReadByte() != 0;
        }

        /// <summary>
        /// Reads one byte.
        /// </summary>
        public byte ReadByte()
        {
            Fill(1);
            return _buffer[0];
        }

        /// <summary>
        /// Reads a DateTime written by <see cref="StreamingWriter.Write(DateTime)"/>.
        /// </summary>
        public DateTime ReadDateTime()
        {
            long ticks = ReadInt64();
            return new DateTime(ticks, (DateTimeKind)ReadByte());
        }

        /// <summary>
        /// Reads a TimeSpan written by <see cref="StreamingWriter.Write(TimeSpan)"/>.
        /// </summary>
        public TimeSpan ReadTimeSpan()
        {
            return new TimeSpan(ReadInt64());
        }

        internal short ReadInt16()
        {
            Fill(2);
            return (short)(_buffer[0] | (_buffer[1] << 8));
        }

        internal long ReadInt64()
        {
            Fill(8);
            long value = 0;
            for (int i = 7; i >= 0; i--)
            {
                value = (value << 8) | _buffer[i];
            }
            return value;
        }

        /// <summary>
        /// Reads a string written by <see cref="StreamingWriter.WriteString"/>.
        /// </summary>
        internal string ReadString()
        {
            int length = ReadInt();
            if (length < 0)
            {
                throw new InvalidDataException("Negative string length.");
            }
            return Encoding.UTF8.GetString(ReadBytes(length));
        }

        internal byte[] ReadBytes(int count)
        {
            byte[] bytes = new byte[count];
            ReadExactly(bytes, count);
            return bytes;
        }

        private void Fill(int count)
        {
            ReadExactly(_buffer, count);
        }

        /// <summary>
        /// Reads exactly <paramref name="count"/> bytes; a stream such as a network stream may
        /// return fewer per call.
        /// </summary>
        private void ReadExactly(byte[] bytes, int count)
        {
            int offset = 0;
            while (offset < count)
            {
                int read = _stream.Read(bytes, offset, count - offset);
                if (read <= 0)
                {
                    throw new EndOfStreamException();
                }
                offset += read;
            }
        }
        #endregion
    }
}
