/*
 * Carries a scanned literal's boxed value (an integer type, float, double or string from the
 * scanner states) along with its input span. Only the parameterless constructor leaves the value
 * null, which Description reports as "a literal".
 */
using System;

namespace SeldeTec.Evaluator.Tokens
{
	public class LiteralToken : Token
	{
		/// <summary>
		/// The literal value.
		/// </summary>
		private object _value;

		#region Constructors

		public LiteralToken ()
		{
			_value = null;
		}

		public LiteralToken (object value, int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
			if (value == null) throw new ArgumentNullException ("value");
			_value = value;
		}

		#endregion

		#region Properties

		public object Value { get { return _value; } }

		public override string Description
		{
			get
			{
				if (_value == null) return "a literal";

				return string.Format ("a literal of type '{0}', value '{1}'", _value.GetType ().Name, _value);
			}
		}

		#endregion
	}
}
