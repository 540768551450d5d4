using System;
using System.Text;

using SeldeTec.Evaluator.Tokens;
using Keywords = SeldeTec.Evaluator.Tokens.Keywords;
using Operators = SeldeTec.Evaluator.Tokens.Operators;

namespace SeldeTec.Evaluator.Scanning.States
{
	/// <summary>
	/// The string state.
	/// </summary>
	sealed public class StringState : State
	{
		/// <summary>
		/// Set on the first quote of a doubled pair in a verbatim string, so the second one is
		/// read as text and does not close the string.
		/// </summary>
		private bool _pairedQuote;

		#region Constructors

		/// <summary>
		/// The start position is that of the opening '"' or '@'.
		/// </summary>
		public StringState (IContext context, int startPosition)
			: base (context, startPosition)
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Process a single character.
		/// </summary>
		/// <param name="c">The character to process.</param>
		/// <param name="position">The current position.</param>
		/// <param name="state">The state to return, if any.</param>
		public override void Process (char c, int position, out State state)
		{
			// Once the string is closed (and it's not an empty string) we're done.
			//
			if (c == '"')
			{
				// The token's first character decides the kind. An '@' start is verbatim, and its
				// second character is a '"'.
				string p = this.Context.GetSubstring (this.StartPosition, this.StartPosition);

				if (p == "@")
				{
					// We're a verbatim string.
					//
					// The second quote of a doubled pair is text.
					//
					if (_pairedQuote)
					{
						_pairedQuote = false;
						state = this;
						return;
					}

					// See if there is anything at all.
					//
					if (position - this.StartPosition <= 1)
					{
						// The opening quote right after '@' is at StartPosition + 1, so it doesn't
						// close the string.
						state = this;
						return;
					}

					// If the next character is not a '"', we are done.  If the next character
					// is a '"', it must be escaping inside the verbatim string and we want to
					// go on.
					//
					if (position + 1 >= this.Context.Length || this.Context.GetSubstring (position + 1, position + 1) != "\"")
					{
						// Now build the string.
						//
						StringBuilder sb = new StringBuilder ();
						// In the built text, each quote must be followed by another quote, and the
						// pair adds a single quote. A lone quote is an illegal literal.
						bool lastWasQuote = false;
						// The content starts after the '@' and the opening quote, and stops before
						// the closing quote.
						for (int p2 = this.StartPosition + 2; p2 < position; p2++)
						{
							string s = this.Context.GetSubstring (p2, p2);
							char c2 = s [0];

							if (lastWasQuote)
							{
								if (c2 == '"')
								{
									lastWasQuote = false;
									sb.Append (c2);
								}
								else
								{
									throw new ScanException ("Illegal string literal.", this.StartPosition, position);
								}
								continue;
							}

							if (c2 == '"')
							{
								lastWasQuote = true;
								continue;
							}

							sb.Append (c2);
						};

						// Add it to the list of tokens.
						//
						Tokens.LiteralToken t = new Tokens.LiteralToken (sb.ToString (), this.StartPosition, position);
						this.Context.AddToken (t);

						// And revert to initial state.
						//
						state = new IndeterminateState (this.Context, position + 1);
						return;
					}

					_pairedQuote = true;
				}
				else
				{
					// See if there is anything at all.
					//
					if (position - this.StartPosition == 0)
					{
						// A '"' at the start position is the opening quote.
						state = this;
						return;
					}

					// A quote preceded by a backslash does not close the string.
					if (this.Context.GetSubstring (position - 1, position - 1) != "\\")
					{
						// Now build the string.
						//
						StringBuilder sb = new StringBuilder ();
						bool lastWasBackslash = false;
						// The content lies between the opening and closing quotes. The token span
						// includes both quotes.
						for (int p2 = this.StartPosition + 1; p2 < position; p2++)
						{
							string s = this.Context.GetSubstring (p2, p2);
							char c2 = s [0];

							// With the closing rule above, any backslash in an ordinary string
							// ends either here or as an incomplete token.
							if (lastWasBackslash)
							{
								// Escape sequences are not supported.
								//
								throw new System.NotSupportedException ();
							}

							if (c2 == '\\')
							{
								lastWasBackslash = true;
								continue;
							}

							sb.Append (c2);
						};

						// Add it to the list of tokens.
						//
						Tokens.LiteralToken t = new Tokens.LiteralToken (sb.ToString (), this.StartPosition, position);
						this.Context.AddToken (t);

						// And revert to initial state.
						//
						state = new IndeterminateState (this.Context, position + 1);
						return;
					}
				}
			}

			// We're still in pending state.
			//
			state = this;
		}

		#endregion
	}
}
