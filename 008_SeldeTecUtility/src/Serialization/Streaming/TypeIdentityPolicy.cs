using System;
using System.IO;

namespace SeldeTec.Utility.Serialization.Streaming
{
    /// <summary>
    /// Decides how the identity of a type is written before a value that is read back
    /// polymorphically. A <see cref="StreamingWriter"/> and the <see cref="StreamingReader"/> that
    /// reads its output must use the same policy.
    /// </summary>
    /// <remarks>
    /// Without a policy the identity is the type's stable name (see
    /// <see cref="TypeNameIdentityPolicy"/>); <see cref="MappedIdentityPolicy{T}"/> writes short
    /// ids instead.
    /// </remarks>
    public abstract class TypeIdentityPolicy
    {
        internal TypeIdentityPolicy()
        {
        }

        /// <summary>
        /// Writes the identity of <paramref name="type"/>.
        /// </summary>
        internal abstract void WriteIdentity(StreamingWriter writer, Type type);

        /// <summary>
        /// Reads an identity written by <see cref="WriteIdentity"/> and returns its type.
        /// </summary>
        internal abstract Type ReadIdentity(StreamingReader reader);
    }

    /// <summary>
    /// The identity used when no policy is given: the stable name of the type, its full name and
    /// the simple name of its assembly with no version (for example
    /// "SeldeTec.Syncro.Common.FolderChanged, SeldeTec.Syncro.Common"), written as a string.
    /// </summary>
    internal sealed class TypeNameIdentityPolicy : TypeIdentityPolicy
    {
        /// <summary>
        /// The single instance; the policy holds no state.
        /// </summary>
        public static readonly TypeNameIdentityPolicy Instance = new TypeNameIdentityPolicy();

        private TypeNameIdentityPolicy()
        {
        }

        internal override void WriteIdentity(StreamingWriter writer, Type type)
        {
            writer.WriteString(TypeHandlers.GetStableName(type));
        }

        internal override Type ReadIdentity(StreamingReader reader)
        {
            string name = reader.ReadString();
            Type type = TypeHandlers.FindType(name);
            if (type == null)
            {
                throw new InvalidDataException(String.Format("The stream names an unknown type '{0}'.", name));
            }
            return type;
        }
    }
}
