using System;

using SeldeTec.Evaluator.Tokens;
using Keywords = SeldeTec.Evaluator.Tokens.Keywords;
using Operators = SeldeTec.Evaluator.Tokens.Operators;

namespace SeldeTec.Evaluator.Scanning.States
{
	/// <summary>
	/// The operator state.
	/// </summary>
	sealed public class OperatorState : State
	{
		#region Constructors

		/// <summary>
		/// The start position is that of the first operator character.
		/// </summary>
		public OperatorState (IContext context, int startPosition)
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
			// If it's an operator character and we have fewer than two, keep going.
			//
			if (position - this.StartPosition < 2 && "+-*/=!%^&|?:".IndexOf (c) >= 0)
			{
				// At most two characters are collected, at StartPosition and StartPosition + 1.
				// This is greedy, so "1+-2" reads "+-" and fails as an unknown operator.
				state = this;
				return;
			}

			// Parse the string we have.
			string op = this.Context.GetSubstring (this.StartPosition, position - 1);

			// Add appropriate token.
			Token token = CreateOperatorToken (op, this.StartPosition, position - 1);
			// The end is position - 1 because the current character is not part of the operator.
			this.Context.AddToken (token);

			// Always switch back to initial state.
			//
			state = new IndeterminateState (this.Context, position);
			// The terminating character is processed again from the initial state.
			state.Process (c, position, out state);
		}

		/// <summary>
		/// Create token for the operator.
		/// </summary>
		/// <param name="op">The operator.</param>
		/// <param name="s">The start position of the operator.</param>
		/// <param name="e">The end position of the operator.</param>
		/// <returns>A token representing the specified operator</returns>
		private Token CreateOperatorToken (string op, int s, int e)
		{
			// If there is one letter:
			//
			if (op.Length == 1)
			{
				char c = op [0];
				switch (c)
				{
				// Operators.
				//
				case ':': return new Operators.Conditional.ConditionalColonToken (s, e);

				// A lone '!' is the unary not. Followed by '=', it becomes "!=" below.
				case '!': return new Operators.Unary.NotToken (s, e);

				// Operators.
				//
				case '+': return new Operators.Additive.PlusToken (s, e);
				case '-': return new Operators.Additive.MinusToken (s, e);
				// These characters are scanned as operators but produce no token. The
				// NotSupportedException carries no position.
				case '*': throw new NotSupportedException ();
				case '/': throw new NotSupportedException ();

				case '=': throw new NotSupportedException ();
				case '%': throw new NotSupportedException ();
				case '^': throw new NotSupportedException ();
				case '&': throw new NotSupportedException ();
				case '|': throw new NotSupportedException ();
				case '~': throw new NotSupportedException ();

				case '?': return new Operators.Conditional.ConditionalQuestionToken (s, e);

				default:
					throw new Exception ();
				}
			}

			// Any pair whose second character is '=' is handled first, so "+=" never reaches the
			// switch below.
			if (op.Length == 2)
			{
				// Operator ends with '=', they all mean something.
				//
				if (op [1] == '=')
				{
					switch (op [0])
					{
						case '+': throw new NotSupportedException ();
						case '-': throw new NotSupportedException ();
						case '/': throw new NotSupportedException ();
						case '*': throw new NotSupportedException ();

						// Only "!=" and "==" produce tokens among the pairs ending in '='.
						case '!': return new Operators.Equality.NotEqualityToken (s, e);
						case '=': return new Operators.Equality.EqualityToken (s, e);

						case '%': throw new NotSupportedException ();
						case '^': throw new NotSupportedException ();
						case '&': throw new NotSupportedException ();
						case '|': throw new NotSupportedException ();
						case '~': throw new NotSupportedException ();

						default:
							throw new Exception ();
					}
				}

				// Two char operators?
				//
				switch (op)
				{
				case "++": return new Operators.Shared.IncrementToken (s, e);
				case "--": return new Operators.Shared.DecrementToken (s, e);
				case "&&": return new Operators.Logical.LogicalAndToken (s, e);
				case "||": return new Operators.Logical.LogicalOrToken (s, e);
				}

				// Other pairs of operator characters, such as "+-" or "?:", are reported with
				// their two-character span.
				throw new ScanException(
							String.Format ("Unknown operator '{0}'.", op),
							s, e);
			}

			throw new Exception ();
		}

		#endregion
	}
}
