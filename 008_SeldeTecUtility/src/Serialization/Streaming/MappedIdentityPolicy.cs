using System;
using System.Collections.Generic;
using System.IO;

namespace SeldeTec.Utility.Serialization.Streaming
{
    /// <summary>
    /// An identity policy that writes a fixed id of type <typeparamref name="T"/> for each type
    /// it maps. A subclass registers its mappings in its constructor; a type with no mapping
    /// can't be written polymorphically under the policy.
    /// </summary>
    /// <typeparam name="T">The id type, written as a built-in value (for example Int16).</typeparam>
    public abstract class MappedIdentityPolicy<T> : TypeIdentityPolicy
    {
        #region Nested types
        /// <summary>
        /// One mapping of an id to a type.
        /// </summary>
        public sealed class IdentityMapping
        {
            internal readonly T Id;
            internal readonly Type Type;

            /// <summary>
            /// Maps <paramref name="id"/> to <paramref name="type"/>.
            /// </summary>
            public IdentityMapping(T id, Type type)
            {
                Id = id;
                Type = type;
            }
        }
        #endregion

        private readonly Dictionary<T, Type> _typesById = new Dictionary<T, Type>();
        private readonly Dictionary<Type, T> _idsByType = new Dictionary<Type, T>();

        /// <summary>
        /// Creates an empty policy.
        /// </summary>
        protected MappedIdentityPolicy()
        {
        }

        /// <summary>
        /// Adds the mappings; an id or a type that is already mapped throws an
        /// <see cref="ArgumentException"/>.
        /// </summary>
        protected void Register(params IdentityMapping[] mappings)
        {
            foreach (IdentityMapping mapping in mappings)
            {
                _typesById.Add(mapping.Id, mapping.Type);
                _idsByType.Add(mapping.Type, mapping.Id);
            }
        }

        internal override void WriteIdentity(StreamingWriter writer, Type type)
        {
            T id;
            if (!_idsByType.TryGetValue(type, out id))
            {
                throw new InvalidOperationException(String.Format("{0} maps no id to the type {1}.", GetType().Name, type));
            }
            writer.Write<T>(id);
        }

        internal override Type ReadIdentity(StreamingReader reader)
        {
            T id = reader.Read<T>();
            Type type;
            if (!_typesById.TryGetValue(id, out type))
            {
                throw new InvalidDataException(String.Format("{0} maps no type to the id {1}.", GetType().Name, id));
            }
            return type;
        }
    }
}
