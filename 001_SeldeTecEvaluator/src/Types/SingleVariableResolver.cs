namespace SeldeTec.Evaluator.Types
{
	using System;

	/// <summary>
	/// Resolve a single variable name to a wrapped object.
	/// </summary>
	public sealed class SingleVariableResolver : IVariableResolver
	{
		/// <summary>
		/// Stores the variable name.
		/// </summary>
		private string _name;

		/// <summary>
		/// Stores the wrapped object that is bound to the variable name.
		/// </summary>
		private ObjectWrapper _wrapper;

		/// <summary>
		/// This constructor creates a new <see cref="SingleVariableResolver"/> instance.
		/// </summary>
		/// <param name="name">The variable name.</param>
		/// <param name="value">The value of the variable (also used to specify its type).</param>
		/// <exception cref="ArgumentNullException">Either the <paramref name="name"/> or <paramref name="value"/> parameter is null.</exception>
		public SingleVariableResolver(string name, object value)
		{
			if (name == null) { throw new ArgumentNullException("name"); }
			// The value's type cannot be taken from null, so a null value needs the constructor
			// that takes an explicit type.
			if (value == null) { throw new ArgumentNullException("value"); }
			_name = name;
			// The runtime type is used, not a declared one. A string held as object is wrapped as
			// System.String, and a boxed int as System.Int32.
			_wrapper = new ObjectWrapper(value.GetType(), value);
		}

		/// <summary>
		/// This constructor creates a new <see cref="SingleVariableResolver"/> instance.
		/// </summary>
		/// <param name="name">The variable name.</param>
		/// <param name="type">The type of the value.</param>
		/// <param name="value">The value of the variable (may be null).</param>
		/// <exception cref="ArgumentNullException">Either the <paramref name="name"/> or <paramref name="type"/> parameter is null.</exception>
		/// <exception cref="ArgumentException">The value parameter is not null and not assignable to the type parameter.</exception>
		public SingleVariableResolver(string name, Type type, object value)
		{
			if (name == null) { throw new ArgumentNullException("name"); }
			// The value is left unchecked here. ObjectWrapper allows null and throws
			// ArgumentException when the value cannot be assigned to the type.
			if (type == null) { throw new ArgumentNullException("type"); }
			_name = name;
			_wrapper = new ObjectWrapper(type, value);
		}

		/// <summary>
		/// Implements the <see cref="IVariableResolver.ResolveVariable"/> method for <see cref="SingleVariableResolver"/> class.
		/// </summary>
		/// <param name="name">The name of the variable to resolve.</param>
		/// <returns>A wrapped object for that variable or null if the variable could not be resolved.</returns>
		public ObjectWrapper ResolveVariable(string name)
		{
			// The comparison is ordinal and case-sensitive. The same wrapper instance is returned
			// on every match, and a null name never matches because _name cannot be null.
			if (name == _name)
			{
				return _wrapper;
			}
			return null;
		}
	}
}
