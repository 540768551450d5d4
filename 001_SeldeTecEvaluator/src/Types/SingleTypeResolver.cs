namespace SeldeTec.Evaluator.Types
{
	using System;

	/// <summary>
	/// Resolve a single type either by its name or by its namespace.
	/// </summary>
	public sealed class SingleTypeResolver : ITypeResolver
	{
		/// <summary>
		/// Stores theh type that is to be resolved.
		/// </summary>
		private Type _type;

		/// <summary>
		/// This constructor creates a new <see cref="SingleTypeResolver"/> instance.
		/// </summary>
		/// <param name="type">The type to resolve.</param>
		/// <exception cref="ArgumentNullException">The <paramref name="type"/> paramter is null.</exception>
		public SingleTypeResolver(Type type)
		{
			if (type == null) { throw new ArgumentNullException("type"); }
			_type = type;
		}
		
		/// <summary>
		/// Implements the <see cref="ITypeResolver.IsNamespace"/> implementation for the <see cref="SingleTypeResolver"/> class.
		/// </summary>
		/// <param name="name">The full or partial name of the namespace to resolve.</param>
		/// <returns>True if the namespace was resolved or false otherwise.</returns>
		public bool IsNamespace(string name)
		{
			// Only an exact match of the full namespace counts. "System" does not match a type in
			// "System.Collections", and neither does a partial name. A type with no namespace has
			// a null Namespace, so it matches only a null name.
			string shortName = _type.Namespace;
			if (shortName == name)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Implements the <see cref="ITypeResolver.Resolve"/> implementation for the <see cref="SingleTypeResolver"/> class.
		/// </summary>
		/// <param name="name">The full or partial name of the type to resolve.</param>
		/// <returns>The <see cref="System.Type"/> object corresponding to the specified name
		/// or null if the name could not be resolved.</returns>
		public Type Resolve(string name)
		{
			// This builds Namespace + "." + Name, for example "System.Int32". A nested type yields
			// "Ns.Inner" without its outer type, and a type with no namespace yields ".Name". A
			// short name on its own never matches.
			string fullName = string.Format("{0}.{1}", _type.Namespace, _type.Name);
			if (fullName == name)
			{
				return _type;
			}
			return null;
		}
	}
}
