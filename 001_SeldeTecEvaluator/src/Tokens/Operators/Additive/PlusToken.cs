/*
 * '+' as a binary operator token at precedence 4, level with MinusToken; OperatorState creates it
 * for a lone '+'.
 */
namespace SeldeTec.Evaluator.Tokens.Operators.Additive
{
	public sealed class PlusToken : BinaryOperatorToken
	{
		public PlusToken ()
		{
		}

		public PlusToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}

		public override string Description
		{
			get
			{
				return "+";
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
