/*
 * The ')' token, emitted by IndeterminateState straight from its own character with no lookahead.
 * Its precedence of 0 is the lowest number of any token shown, as for '('.
 */
namespace SeldeTec.Evaluator.Tokens.Operators.Shared
{
	/// <summary>
	/// Represents a ')' token.
	/// </summary>
	public sealed class CloseRoundBracketToken : OperatorToken
	{
		public CloseRoundBracketToken ()
		{
		}

		public CloseRoundBracketToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}

		public override string Description
		{
			get
			{
				return ")";
			}
		}

		public override int Precedence
		{
			get
			{
				return 0;
			}
		}
	}
}
