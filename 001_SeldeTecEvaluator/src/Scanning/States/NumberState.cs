using System;

using SeldeTec.Evaluator.Tokens;
using Keywords = SeldeTec.Evaluator.Tokens.Keywords;
using Operators = SeldeTec.Evaluator.Tokens.Operators;

namespace SeldeTec.Evaluator.Scanning.States
{
	/// <summary>
	/// The Number state.
	/// </summary>
	sealed public class NumberState : State
	{
		/// <summary>
		/// The start position is that of the first digit.
		/// </summary>
		public NumberState (IContext context, int startPosition)
			: base (context, startPosition)
		{
		}

		public override void Process (char c, int position, out State state)
		{
			// If it's a digit, keep going.
			//
			if (char.IsNumber (c) || c == 'U' || c == 'u' || c == 'L' || c == 'l' || c == 'X' || c == 'x'
				|| (Uri.IsHexDigit (c) && this.Context.GetSubstring (this.StartPosition, position - 1).ToLower ().StartsWith ("0x")))
			{
				// Digits and the U, L and X letters are collected in any order, and after "0x" the
				// hex digits A to F too. Their validity is only checked once the token ends, so
				// "12uL" reaches the suffix switch as "ul".
				state = this;
				return;
			}

			// Is it an exponent?  If so, switch to fractional state.
			//
			if (c == 'E' || c == 'e' || c == 'F' || c == 'f')
			{
				// An 'E' or 'F' turns the whole token, from its first digit, into a real number.
				// The character is then handled by RealNumberState.
				state = new RealNumberState (this.Context, this.StartPosition);
				state.Process (c, position, out state);
				return;
			}

			// If it's a decimal, it means we're parsing a real number.
			//
			if (c == '.' && position + 1 < this.Context.Length && char.IsDigit (this.Context.GetSubstring (position + 1, position + 1) [0]))
			{
				// A '.' only counts as a decimal point when a digit follows it. In "3.x" the
				// integer 3 ends here and the '.' becomes a period token.
				state = new RealNumberState (this.Context, this.StartPosition);
				state.Process (c, position, out state);
				return;
			}

			// Parse the string we have.
			//
			string value = this.Context.GetSubstring (this.StartPosition, position - 1);

			// Integer or hex?
			//
			LiteralToken literalToken;
			// "0x" followed by at least one character is parsed as a hex int. More than eight hex
			// digits do not fit and are a ScanException.
			if (value.Length > 2 && value[0] == '0' && (value[1] == 'X' || value[1] == 'x'))
			{
				int hex;
				if (!int.TryParse (value.Substring (2), System.Globalization.NumberStyles.HexNumber, null, out hex))
				{
					throw new ScanException (String.Format ("Invalid integer literal '{0}'.", value), this.StartPosition, position - 1);
				}
				literalToken = new LiteralToken (hex, this.StartPosition, position - 1);
			}
			else
			{
				// Scan integer part.
				//
				int valPos = 0;
				// This splits the leading decimal digits from the suffix, for example "42UL" into
				// "42" and "UL".
				while (valPos < value.Length && char.IsDigit (value[valPos]))
				{
					valPos++;
				}

				// Initially no way to rep it.
				//
				string strInt = value.Substring (0, valPos);
				// Lower-casing makes suffixes case-insensitive, so "Lu", "lU" and "LU" all match
				// "lu".
				string suffix = value.Substring (valPos).ToLower ();

				// No digits.
				//
				if (strInt == String.Empty)
				{
					// This is reached when the first character is not a decimal digit.
					throw new ScanException (String.Format ("Invalid integer literal '{0}'.", value), this.StartPosition, position - 1);
				}

				// Switch on suffix.
				//
				switch (suffix)
				{
					// Int.
					//
				case "":
					int i;
					// With no suffix, the first of int, uint, long and ulong that fits is used.
					// For example, 3000000000 becomes a uint and 5000000000 becomes a long.
					if (Int32.TryParse (strInt, out i))
					{
						literalToken = new LiteralToken (i, this.StartPosition, position - 1);
						break;
					}

					// Too big for an int, try the wider types in turn.
					//
					uint iu;
					if (UInt32.TryParse (strInt, out iu))
					{
						literalToken = new LiteralToken (iu, this.StartPosition, position - 1);
						break;
					}

					long il;
					if (Int64.TryParse (strInt, out il))
					{
						literalToken = new LiteralToken (il, this.StartPosition, position - 1);
						break;
					}

					ulong iul;
					if (UInt64.TryParse (strInt, out iul))
					{
						literalToken = new LiteralToken (iul, this.StartPosition, position - 1);
						break;
					}

					// This is reached for values above 18446744073709551615, the largest ulong.
					throw new ScanException (String.Format ("Cannot represent '{0}' as an unsigned long.", strInt), this.StartPosition, position - 1);

					// Long.
					//
				case "l":
					long l;
					// An "l" suffix gives a long, or a ulong above 9223372036854775807.
					if (Int64.TryParse (strInt, out l))
					{
						literalToken = new LiteralToken (l, this.StartPosition, position - 1);
						break;
					}

					// Should only have gotten here if too big.
					//
					ulong ul;
					if (UInt64.TryParse (strInt, out ul))
					{
						literalToken = new LiteralToken (ul, this.StartPosition, position - 1);
						break;
					}

					throw new ScanException (String.Format ("Cannot represent '{0}' as an unsigned long.", strInt), this.StartPosition, position - 1);

					// UInt.
					//
				case "u":
					uint ui;
					// A "u" suffix gives a uint, or a ulong above 4294967295.
					if (UInt32.TryParse (strInt, out ui))
					{
						literalToken = new LiteralToken (ui, this.StartPosition, position - 1);
						break;
					}

					// Too big for a uint, try an unsigned long.
					//
					ulong uul;
					if (UInt64.TryParse (strInt, out uul))
					{
						literalToken = new LiteralToken (uul, this.StartPosition, position - 1);
						break;
					}

					throw new ScanException (String.Format ("Cannot represent '{0}' as an unsigned long.", strInt), this.StartPosition, position - 1);

					// ULong.
					//
				case "ul":
				// Both orders of the two suffix letters are accepted.
				case "lu":
					ulong bui;
					if (UInt64.TryParse (strInt, out bui))
					{
						literalToken = new LiteralToken (bui, this.StartPosition, position - 1);
						break;
					}

					throw new ScanException (String.Format ("Cannot represent '{0}' as an unsigned long.", strInt), this.StartPosition, position - 1);

				default:
					// Examples are "12x" and "5lul", or "0x" with nothing after it.
					throw new ScanException (String.Format ("Unknown integer literal suffix '{0}'.", suffix), this.StartPosition, position - 1);
				}
			}

			// Add literal.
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
