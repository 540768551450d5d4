/*
 * Starts every token. A space or tab, comma or bracket is consumed on the spot, while a letter,
 * digit, quote, '@' or operator character picks the state for a longer token and is handed
 * straight to it. Every other scanning state ends its token by creating a fresh
 * IndeterminateState, so control keeps returning here.
 */
using System;

namespace SeldeTec.Evaluator.Scanning.States
{
	/// <summary>
	/// The State class implements an FSM to handle input.
	/// </summary>
	sealed public class IndeterminateState : State
	{
		#region Constructors

		public IndeterminateState (IContext context, int startPosition)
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
		/// <param name="state">The state to retur, if any.</param>
		public override void Process (char c, int position, out State state)
		{
			switch (c)
			{
			// When Tokenize's '\0' sentinel arrives here, no token is pending, and null tells
			// Tokenize the input ended cleanly.
			case '\0': state = null; break;
			case ' ':
			case '\t':
				state = new IndeterminateState (this.Context, position + 1); break;
			// The period itself is not processed again; PeriodState judges by the next character,
			// so ".5" becomes a number and "a.b" gives a PeriodToken.
			case '.': state = new PeriodState (this.Context, this.StartPosition); break;
			case ',':
				this.Context.AddToken (new Tokens.Operators.Shared.CommaToken (this.StartPosition, position));
				state = new IndeterminateState (this.Context, position + 1);
				break;
			case '(':
				this.Context.AddToken (new Tokens.Operators.Shared.OpenRoundBracketToken (this.StartPosition, position));
				state = new IndeterminateState (this.Context, position + 1);
				break;
			case ')':
				this.Context.AddToken (new Tokens.Operators.Shared.CloseRoundBracketToken (this.StartPosition, position));
				state = new IndeterminateState (this.Context, position + 1);
				break;
			case '"':
			case '@':
				state = new StringState (this.Context, this.StartPosition);
				// Passing the opening character on lets StringState read it at its StartPosition,
				// which is how it tells '@' verbatim strings from plain ones.
				state.Process (c, position, out state);
				break;
			case ':':
			case '?':
			case '!':
			case '=':
			case '+':
			case '-':
			case '*':
			case '/':
			case '&':
			case '|':
			case '%':
			case '^':
			case '~':
				state = new OperatorState (this.Context, this.StartPosition);
				state.Process (c, position, out state);
				break;
			default:
				if (char.IsLetter (c))
				{
					state = new KeywordOrIdentifierState (this.Context, this.StartPosition);
					state.Process (c, position, out state);
				}
				else if (char.IsNumber (c))
				{
					state = new NumberState (this.Context, this.StartPosition);
					state.Process (c, position, out state);
				}
				else
				{
					throw new ScanException(
						String.Format ("Unknown token '{0}'.", this.Context.GetSubstring (this.StartPosition, position)),
						this.StartPosition, position);
				}
				break;
			}
		}

		#endregion
	}
}
