using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SeldeTec.Utility.Serialization.Streaming
{
    /// <summary>
    /// The registry of stream type handlers: for each type, the read and write delegates of each
    /// of its stream versions, and the built-in layouts of the basic types.
    /// </summary>
    /// <remarks>
    /// Types marked with <see cref="AutoRegisterTypeHandlerAttribute"/> register themselves: when
    /// a handler or a type name is not found, every loaded assembly that references this one and
    /// has not been searched yet is searched for marked types, and their static
    /// <c>RegisterTypeHandler()</c> methods are called. An assembly loaded after the first use is
    /// therefore searched on the first miss after it is loaded.
    /// </remarks>
    public static class TypeHandlers
    {
        #region Nested types
        /// <summary>
        /// The stream versions of one type.
        /// </summary>
        internal sealed class TypeHandler
        {
            private readonly Type _type;
            private readonly Dictionary<short, ReadTypeFromStreamHandler> _readers = new Dictionary<short, ReadTypeFromStreamHandler>();
            private WriteTypeToStreamHandler _writer;
            private short _writeVersion;

            public TypeHandler(Type type)
            {
                _type = type;
            }

            public void Add(short version, ReadTypeFromStreamHandler read, WriteTypeToStreamHandler write)
            {
                _readers[version] = read;
                // The highest version with a writer is the one written.
                if (write != null && (_writer == null || version >= _writeVersion))
                {
                    _writer = write;
                    _writeVersion = version;
                }
            }

            /// <summary>
            /// Writes the version, then the contents through that version's writer.
            /// </summary>
            public void Write(StreamingWriter writer, object o)
            {
                if (_writer == null)
                {
                    throw new InvalidOperationException(String.Format("No version of {0} has a stream writer.", _type));
                }
                writer.WriteInt16(_writeVersion);
                _writer(writer, o);
            }

            /// <summary>
            /// Reads the version, then the contents through that version's reader.
            /// </summary>
            public object Read(StreamingReader reader, object o)
            {
                short version = reader.ReadInt16();
                ReadTypeFromStreamHandler read;
                if (!_readers.TryGetValue(version, out read) || read == null)
                {
                    throw new InvalidDataException(String.Format("Version {0} of {1} can't be read.", version, _type));
                }
                return read(reader, o);
            }
        }

        /// <summary>
        /// The fixed layout of a built-in type; it carries no version.
        /// </summary>
        internal sealed class BuiltIn
        {
            public readonly Func<StreamingReader, object> Read;
            public readonly Action<StreamingWriter, object> Write;

            public BuiltIn(Func<StreamingReader, object> read, Action<StreamingWriter, object> write)
            {
                Read = read;
                Write = write;
            }
        }
        #endregion

        /// <summary>
        /// Version given to handlers registered without one.
        /// </summary>
        private const short _defaultVersion = 0;

        private static readonly object _lock = new object();
        private static readonly Dictionary<Type, TypeHandler> _handlers = new Dictionary<Type, TypeHandler>();
        private static readonly Dictionary<Type, BuiltIn> _builtIns = new Dictionary<Type, BuiltIn>();
        private static readonly Dictionary<string, Type> _typesByName = new Dictionary<string, Type>();
        private static readonly HashSet<Assembly> _searchedAssemblies = new HashSet<Assembly>();

        static TypeHandlers()
        {
            AddBuiltIn<int>(r => r.ReadInt(), (w, o) => w.Write((int)o));
            AddBuiltIn<short>(r => r.ReadInt16(), (w, o) => w.WriteInt16((short)o));
            AddBuiltIn<bool>(r => r.ReadBool(), (w, o) => w.Write((bool)o));
            AddBuiltIn<byte>(r => r.ReadByte(), (w, o) => w.Write((byte)o));
            AddBuiltIn<DateTime>(r => r.ReadDateTime(), (w, o) => w.Write((DateTime)o));
            AddBuiltIn<TimeSpan>(r => r.ReadTimeSpan(), (w, o) => w.Write((TimeSpan)o));
            AddBuiltIn<Guid>(r => new Guid(r.ReadBytes(16)), (w, o) => w.WriteBytes(((Guid)o).ToByteArray()));
            AddBuiltIn<string>(r => r.ReadString(), (w, o) => w.WriteString((string)o));
            // A Uri is its kind (1 for absolute) and its original string; the kind is kept because
            // Mono takes a relative path such as "/a" for an absolute file Uri.
            AddBuiltIn<Uri>(
                r => r.ReadBool() ? new Uri(r.ReadString(), UriKind.Absolute) : new Uri(r.ReadString(), UriKind.Relative),
                (w, o) =>
                {
                    w.Write(((Uri)o).IsAbsoluteUri);
                    w.WriteString(((Uri)o).OriginalString);
                });
            AddBuiltIn<List<string>>(
                r =>
                {
                    int count = r.ReadInt();
                    List<string> list = new List<string>();
                    for (int i = 0; i < count; i++)
                    {
                        list.Add(r.Read<string>());
                    }
                    return list;
                },
                (w, o) =>
                {
                    List<string> list = (List<string>)o;
                    w.Write(list.Count);
                    foreach (string item in list)
                    {
                        w.Write(item);
                    }
                });
        }

        #region Registration
        /// <summary>
        /// Registers the read and write delegates of one stream version of
        /// <typeparamref name="T"/>. The writer writes the highest version that has a write
        /// delegate; the reader uses the read delegate of the version found in the stream, so older
        /// versions registered with a null writer stay readable.
        /// </summary>
        /// <param name="version">The stream version.</param>
        /// <param name="read">Reads this version.</param>
        /// <param name="write">Writes this version, or null if it is only read.</param>
        public static void RegisterTypeHandler<T>(short version, ReadTypeFromStreamHandler read, WriteTypeToStreamHandler write)
        {
            lock (_lock)
            {
                TypeHandler handler;
                if (!_handlers.TryGetValue(typeof(T), out handler))
                {
                    handler = new TypeHandler(typeof(T));
                    _handlers.Add(typeof(T), handler);
                    _typesByName[GetStableName(typeof(T))] = typeof(T);
                }
                handler.Add(version, read, write);
            }
        }

        /// <summary>
        /// Registers the only stream version of <typeparamref name="T"/>, written as version 0.
        /// </summary>
        /// <param name="read">Reads the type.</param>
        /// <param name="write">Writes the type.</param>
        public static void RegisterTypeHandler<T>(ReadTypeFromStreamHandler read, WriteTypeToStreamHandler write)
        {
            RegisterTypeHandler<T>(_defaultVersion, read, write);
        }

        private static void AddBuiltIn<T>(Func<StreamingReader, object> read, Action<StreamingWriter, object> write)
        {
            _builtIns.Add(typeof(T), new BuiltIn(read, write));
            _typesByName.Add(GetStableName(typeof(T)), typeof(T));
        }

        /// <summary>
        /// Calls the RegisterTypeHandler methods of the marked types in the loaded assemblies not
        /// searched yet. Only assemblies that reference this one can hold marked types.
        /// </summary>
        private static void RegisterLoadedAssemblies()
        {
            Assembly thisAssembly = typeof(TypeHandlers).Assembly;
            string thisName = thisAssembly.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!_searchedAssemblies.Add(assembly) || assembly.IsDynamic)
                    continue;
                bool references = assembly == thisAssembly;
                foreach (AssemblyName name in assembly.GetReferencedAssemblies())
                {
                    references |= name.Name == thisName;
                }
                if (!references)
                    continue;
                foreach (Type type in GetTypes(assembly))
                {
                    if (type.ContainsGenericParameters || !type.IsDefined(typeof(AutoRegisterTypeHandlerAttribute), false))
                        continue;
                    MethodInfo register = type.GetMethod("RegisterTypeHandler",
                        BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    if (register != null)
                    {
                        register.Invoke(null, null);
                    }
                }
            }
        }

        private static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // The types that did load can still be searched.
                List<Type> loaded = new List<Type>();
                foreach (Type type in e.Types)
                {
                    if (type != null)
                        loaded.Add(type);
                }
                return loaded;
            }
        }
        #endregion

        #region Lookup
        /// <summary>
        /// Whether <paramref name="type"/> has a built-in layout.
        /// </summary>
        internal static bool IsBuiltIn(Type type)
        {
            return _builtIns.ContainsKey(type);
        }

        /// <summary>
        /// The built-in layout of <paramref name="type"/>, or null.
        /// </summary>
        internal static BuiltIn GetBuiltIn(Type type)
        {
            BuiltIn builtIn;
            _builtIns.TryGetValue(type, out builtIn);
            return builtIn;
        }

        /// <summary>
        /// Whether a value declared as <paramref name="declared"/> is preceded by its type identity:
        /// a reference type that is neither sealed nor built-in, or any reference type written
        /// with <see cref="SerializationHint.Object"/>.
        /// </summary>
        internal static bool HasIdentity(Type declared, bool polymorphic)
        {
            return !declared.IsValueType && (polymorphic || (!declared.IsSealed && !IsBuiltIn(declared)));
        }

        /// <summary>
        /// The registered handler of <paramref name="type"/>, searching newly loaded assemblies
        /// when it is not registered yet.
        /// </summary>
        internal static TypeHandler GetHandler(Type type)
        {
            lock (_lock)
            {
                TypeHandler handler;
                if (!_handlers.TryGetValue(type, out handler))
                {
                    RegisterLoadedAssemblies();
                    if (!_handlers.TryGetValue(type, out handler))
                    {
                        throw new InvalidOperationException(String.Format("No stream type handler is registered for {0}.", type));
                    }
                }
                return handler;
            }
        }

        /// <summary>
        /// The type with the stable name <paramref name="name"/> among the built-in and registered
        /// types, else as found by <see cref="Type.GetType(string)"/> (which loads its assembly);
        /// null if there is none.
        /// </summary>
        internal static Type FindType(string name)
        {
            lock (_lock)
            {
                Type type;
                if (!_typesByName.TryGetValue(name, out type))
                {
                    RegisterLoadedAssemblies();
                    if (!_typesByName.TryGetValue(name, out type))
                    {
                        type = Type.GetType(name, false);
                    }
                }
                return type;
            }
        }

        /// <summary>
        /// The name written as the type identity when no policy is given: the full name and the
        /// simple assembly name, with generic arguments named the same way, so that it doesn't
        /// change with the assembly version.
        /// </summary>
        internal static string GetStableName(Type type)
        {
            string name = type.FullName;
            if (type.IsGenericType)
            {
                List<string> arguments = new List<string>();
                foreach (Type argument in type.GetGenericArguments())
                {
                    arguments.Add("[" + GetStableName(argument) + "]");
                }
                name = type.GetGenericTypeDefinition().FullName + "[" + String.Join(",", arguments) + "]";
            }
            return name + ", " + type.Assembly.GetName().Name;
        }
        #endregion
    }
}
