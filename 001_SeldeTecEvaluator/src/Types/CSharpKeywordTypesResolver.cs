namespace SeldeTec.Evaluator.Types
{
	using System.Collections.Generic;

	/// <summary>
	/// Provide access to C# keywords that also happen to map to .NET types.
	/// </summary>
	public sealed class CSharpKeywordTypesResolver : ITypeResolver
	{
		/// <summary>
		/// Stores a lock that is used when accessing the <see cref="_typeMap"/> field.
		/// </summary>
		private static object _typeMapLock = new object();
		
		/// <summary>
		/// Stores a mapping of C# keyword type names to .NET objects.
		/// </summary>
		private static Dictionary<string, System.Type> _typeMap;

		/// <summary>
		/// Stores a mapping of a string to a type.
		/// </summary>
		private struct StringTypePair
		{
			/// <summary>
			/// The string part of the pair.
			/// </summary>
			internal string Name;
			
			/// <summary>
			/// The type part of the pair.
			/// </summary>
			internal System.Type Type;

			/// <summary>
			/// This constructor creates a new <see cref="StringTypePair"/> instance.
			/// </summary>
			/// <param name="name">The string part of the pair.</param>
			/// <param name="type">The type part of the pair.</param>
			internal StringTypePair(string name, System.Type type)
			{
				Name = name;
				Type = type;
			}
		}

		/// <summary>
		/// Implements the <see cref="ITypeResolver.IsNamespace"/> implementation for the <see cref="CSharpKeywordTypesResolver"/> class.
		/// </summary>
		/// <param name="name">The full or partial name of the namespace to resolve.</param>
		/// <returns>True if the namespace was resolved or false otherwise.</returns>
		public bool IsNamespace(string name)
		{
			// Keywords live in no namespace, so this resolver never claims one.
			return false;
		}
		
		/// <summary>
		/// Implements the <see cref="ITypeResolver.Resolve"/> implementation for the <see cref="CSharpKeywordTypesResolver"/> class.
		/// </summary>
		/// <param name="name">The full or partial name of the type to resolve.</param>
		/// <returns>The <see cref="System.Type"/> object corresponding to the specified name
		/// or null if the name could not be resolved.</returns>
		public System.Type Resolve(string name)
		{
			// Build the map on first use, so a call that arrives before any other still finds
			// every keyword.
			EnsureTypeMap();
            // Keys are exact and case-sensitive, so "Int" or "System.Int32" gives null here. A
            // null name makes the dictionary throw ArgumentNullException rather than return null.
            if (_typeMap.ContainsKey(name))
                return _typeMap[name];
            else
                return null as System.Type;
		}

		/// <summary>
		/// Ensures that the map that maps from C# keyword type names to .NET objects
		/// is populated and ready for use.  This method returns without doing anything
		/// if the map is already populated.
		/// </summary>
		private static void EnsureTypeMap()
		{
			// Every caller takes the lock, even once the map is built, so no thread can read a map
			// that another thread is still filling.
			lock (_typeMapLock)
			{
				if (_typeMap == null)
				{
					// The field is assigned before the loop fills it. This is only sound while
					// every reader goes through the lock.
					_typeMap = new Dictionary<string, System.Type>();
					StringTypePair[] pairs = new StringTypePair[]
		            {
		                new StringTypePair("bool", typeof(bool)),
		                new StringTypePair("byte", typeof(byte)),
		                new StringTypePair("char", typeof(char)),
		                new StringTypePair("decimal", typeof(decimal)),
		                new StringTypePair("double", typeof(double)),
		                new StringTypePair("float", typeof(float)),
		                new StringTypePair("int", typeof(int)),
		                new StringTypePair("long", typeof(long)),
		                new StringTypePair("object", typeof(object)),
		                new StringTypePair("sbyte", typeof(sbyte)),
		                new StringTypePair("short", typeof(short)),
		                new StringTypePair("string", typeof(string)),
		                new StringTypePair("uint", typeof(uint)),
		                new StringTypePair("ulong", typeof(ulong)),
		                new StringTypePair("ushort", typeof(ushort)),
		                new StringTypePair("void", typeof(void)),
		            };
					foreach (StringTypePair pair in pairs)
					{
						// The indexer overwrites rather than throws, so a keyword listed twice
						// keeps its last entry.
						_typeMap[pair.Name] = pair.Type;
					}
				}
			}
		}
	}
}
