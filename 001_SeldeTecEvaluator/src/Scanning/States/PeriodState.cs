using SeldeTec.Evaluator.Tokens;
using Keywords = SeldeTec.Evaluator.Tokens.Keywords;
using Operators = SeldeTec.Evaluator.Tokens.Operators;

namespace SeldeTec.Evaluator.Scanning.States
{
	/// <summary>
	/// Implements the period state. When we get one period
	/// we don't know whether it's the period operator or the
	/// start of a real number, so we process its character in
	/// one of the two new states.
	/// </summary>
	sealed public class PeriodState : State
	{
		/// <summary>
		/// The start position is that of the period, so a real number like ".5" includes it.
		/// </summary>
		public PeriodState (IContext context, int startPosition)
			: base (context, startPosition)
		{
		}

		/// <summary>
		/// Process a character.
		/// </summary>
		/// <param name="c">The character to process.</param>
		/// <param name="position">The current position.</param>
		/// <param name="state">The state to return.</param>
		public override void Process (char c, int position, out State state)
		{
			// If the next character is a number, this is a real number.
			//
			if (char.IsDigit (c))
			{
				// The digit is handed to RealNumberState, whose token starts at the period. ".5"
				// then parses as 0.5.
				state = new RealNumberState (this.Context, this.StartPosition);
			}
			else
			{
				// Add the period token and revert to initial state.
				//
				this.Context.AddToken (new Operators.Primary.PeriodToken (StartPosition, position - 1));
				// The current character is processed again from a fresh state that starts at its
				// position.
				state = new IndeterminateState (this.Context, position);
			}

			// Continue processing the character.
			//
			state.Process (c, position, out state);
		}
	}
}
