/*
 * The '.' operator, added by PeriodState when the period is not followed by a digit, since ".5"
 * becomes a real number instead; precedence 1.
 */
namespace SeldeTec.Evaluator.Tokens.Operators.Primary
{
	/// <summary>
	/// Represents the period operator.
	/// </summary>
	public sealed class PeriodToken : OperatorToken
	{
		public PeriodToken ()
		{
		}

		public PeriodToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}

		public override string Description
		{
			get
			{
				return ".";
			}
		}

		public override int Precedence
		{
			get
			{
				return 1;
			}
		}
	}
}
