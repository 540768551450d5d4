/*
 * The '?' of a conditional expression, made for a lone '?'. Precedence 13 matches ':' and, since
 * lower numbers bind tighter, is the loosest shown.
 */
namespace SeldeTec.Evaluator.Tokens.Operators.Conditional
{
	/// <summary>
	/// Represents the '?' operator in a '?:' expression.
	/// </summary>
	public sealed class ConditionalQuestionToken : OperatorToken
	{
		public ConditionalQuestionToken ()
		{
		}

		public ConditionalQuestionToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}

		public override string Description
		{
			get
			{
				return "?";
			}
		}

		public override int Precedence
		{
			get
			{
				return 13;
			}
		}
	}
}
