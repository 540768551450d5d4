/*
 * '-' as a binary operator token at precedence 4, the same as PlusToken; OperatorState creates it
 * for a lone '-'.
 */
namespace SeldeTec.Evaluator.Tokens.Operators.Additive
{
	public sealed class MinusToken : BinaryOperatorToken
	{
		public MinusToken ()
		{
		}

		public MinusToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}

		public override string Description
		{
			get
			{
				return "-";
			}
		}

		public override int Precedence
		{
			get
			{
				return 4;
			}
		}
	}
}
