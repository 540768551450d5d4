namespace SeldeTec.Evaluator.Types
{
	using System;

	/// <summary>
	/// Wraps a .NET object with type information.
	/// </summary>
	public sealed class ObjectWrapper
	{
		private Type _type;
		private object _value;

		/// <summary>
		/// This constructor creates a new <see cref="ObjectWrapper"/> instance.
		/// </summary>
		/// <param name="type">The type of the wrapped value.</param>
		/// <param name="value">The object to wrap.</param>
		/// <exception cref="ArgumentNullException">The <paramref name="type"/> parameter is null.</exception>
		/// <exception cref="ArgumentException">The value parameter is not null and not assignable to the type parameter.</exception>
		public ObjectWrapper(Type type, object value)
		{
			if (type == null) { throw new ArgumentNullException("type"); }
			// A null value passes for any type, including value types such as int, so Value may be
			// null even when Type cannot hold null.
			if (value != null && !type.IsAssignableFrom(value.GetType()))
			{
				// For example, a string given with typeof(int) throws here, naming System.String
				// and System.Int32.
				throw new ArgumentException(string.Format("Value of type '{0}' cannot be assigned to type '{1}'.", value.GetType().FullName, type.FullName));
			}
			// Both fields are set only here and never change afterwards, so Type and Value stay
			// consistent for the wrapper's life.
			_type = type;
			_value = value;
		}

		/// <summary>
		/// This property returns the type of the wrapped object.
		/// </summary>
		public Type Type
		{
			get { return _type; }
		}

		/// <summary>
		/// This property returns the wrapped value.
		/// </summary>
		public object Value
		{
			get { return _value; }
		}
	}
}
