/*
 * The '(' token, emitted by IndeterminateState as soon as it reads the character. Its precedence
 * of 0 is the tightest-binding number of any token shown, shared with ')'.
 */
namespace SeldeTec.Evaluator.Tokens.Operators.Shared
{
	/// <summary>
	/// Represents a '(' token.
	/// </summary>
	public sealed class OpenRoundBracketToken : OperatorToken
	{
		public OpenRoundBracketToken ()
		{
		}

		public OpenRoundBracketToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}

		public override string Description
		{
			get
			{
				return "(";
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
