/*
 * The '==' operator, built by OperatorState when a two-character operator is '=' followed by '='.
 * Precedence 7, shared with '!='.
 */
namespace SeldeTec.Evaluator.Tokens.Operators.Equality
{
	public sealed class EqualityToken : BinaryOperatorToken
	{
		public EqualityToken ()
		{
		}

		public EqualityToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}

		public override string Description
		{
			get
			{
				return "==";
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
