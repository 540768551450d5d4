/*
 * The '++' token. OperatorState reads at most two operator characters, so "+++" scans as '++' then
 * '+'; precedence 2, like '--'.
 */
namespace SeldeTec.Evaluator.Tokens.Operators.Shared
{
	/// <summary>
	/// Represents a '++' token.
	/// </summary>
	public sealed class IncrementToken : OperatorToken
	{
		public IncrementToken ()
		{
		}

		public IncrementToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}

		public override string Description
		{
			get
			{
				return "++";
			}
		}

		public override int Precedence
		{
			get
			{
				return 2;
			}
		}
	}
}
