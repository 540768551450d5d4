/*
 * The '!=' operator, built by OperatorState for '!' followed by '='. Precedence 7 ties it with
 * '==', looser than '+' and '-'.
 */
namespace SeldeTec.Evaluator.Tokens.Operators.Equality
{
	public sealed class NotEqualityToken : BinaryOperatorToken
	{
		public NotEqualityToken ()
		{
		}

		public NotEqualityToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}

		public override string Description
		{
			get
			{
				return "!=";
			}
		}

		public override int Precedence
		{
			get
			{
				return 7;
			}
		}
	}
}
