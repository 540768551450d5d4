/*
 * The 'new' operator, made by KeywordOrIdentifierState when a scanned word is exactly "new"
 * instead of an IdentifierToken; precedence 1, shared with '.' and '!'.
 */
namespace SeldeTec.Evaluator.Tokens.Operators.Primary
{
	/// <summary>
	/// Represents the 'new' operator.
	/// </summary>
	public sealed class NewKeywordToken : OperatorToken
	{
		public NewKeywordToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}

		public override string Description
		{
			get
			{
				return "new";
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
