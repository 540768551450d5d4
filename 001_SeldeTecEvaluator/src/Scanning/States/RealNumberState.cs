using System;
using System.Globalization;

using SeldeTec.Evaluator.Tokens;
using Keywords = SeldeTec.Evaluator.Tokens.Keywords;
using Operators = SeldeTec.Evaluator.Tokens.Operators;

namespace SeldeTec.Evaluator.Scanning.States
{
	/// <summary>
	/// The RealNumber state.
	/// </summary>
	public sealed class RealNumberState : State
	{
		/// <summary>
		/// The start position is that of the first digit or of a leading period.
		/// </summary>
		public RealNumberState (IContext context, int startPosition)
			: base (context, startPosition)
		{
		}

		/// <summary>
		/// Digits, E, F, periods, and '-' right after an E are all collected. The text is only
		/// validated by the parse below, so "1.5e-3" is read whole.
		/// </summary>
		public override void Process (char c, int position, out State state)
		{
			// If it's a digit, keep going.
			//
			if (char.IsDigit (c) || c == 'E' || c == 'e' || c == 'F' || c == 'f')
			{
				state = this;
				return;
			}

			// Keep going if it's a period.
			//
			if (c == '.')
			{
				// Any number of periods is accepted here. "1.2.3" is collected whole and then
				// fails to parse as a double.
				state = this;
				return;
			}

			// Keep going if it's a hyphen and the value ends in an 'E'.
			//
			if (c == '-' && this.Context.GetSubstring (position - 1, position - 1).ToLower () == "e")
			{
				// Only '-' may follow the exponent letter. A '+' ends the token, so "1e+5" fails
				// to parse "1e".
				state = this;
				return;
			}

			// Parse the string we have.
			//
			string value = this.Context.GetSubstring (this.StartPosition, position - 1);

			// Convert to real number.
			//
			LiteralToken literalToken;
			// A trailing F or f makes a float. For example, "2.5f" gives 2.5f, and "1f" from
			// NumberState gives 1.0f.
			if (value [value.Length - 1] == 'F' || value [value.Length - 1] == 'f')
			{
				// Get the trimmed value.
				//
				string vt = value.Substring (0, value.Length - 1);

				// Parse the trimmed value - treat as a float.
				//
				float f;
				// The invariant culture keeps '.' as the decimal separator whatever the current
				// locale.
				if (float.TryParse (vt, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
				{
					literalToken =
						new LiteralToken (f, this.StartPosition, position - 1);
				}
				else
				{
					throw new ScanException (String.Format ("Cannot represent '{0}' as a float.", vt),
												this.StartPosition, position - 1);
				}
			}
			else
			{
				// Parse the trimmed value - treat as a double.
				//
				double d;
				// Without an 'f', the whole text, including any exponent, is parsed as a double.
				if (double.TryParse (value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				{
					literalToken =
						new LiteralToken (d, this.StartPosition, position - 1);
				}
				else
				{
					throw new ScanException (String.Format ("Cannot represent '{0}' as a double.", value),
												this.StartPosition, position - 1);
				}
			}

			// Add the real number literal.
			//
			this.Context.AddToken (literalToken);

			// Always switch back to initial state.
			//
			state = new IndeterminateState (this.Context, position);
			// The terminating character is processed again from the initial state.
			state.Process (c, position, out state);
		}
	}
}
