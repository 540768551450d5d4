/*
 * Token types for the literal keywords false, null and true. KeywordOrIdentifierState creates one
 * instead of an IdentifierToken only when the scanned word matches exactly, so "True" stays an
 * identifier. Each Description returns the keyword's own spelling.
 */
namespace SeldeTec.Evaluator.Tokens.Keywords
{
	#region FalseKeywordToken

	public sealed class FalseKeywordToken : KeywordToken
	{
		public FalseKeywordToken (int startPosition, int endPosition) : base (startPosition, endPosition)
		{
		}

		public override string Description { get { return "false"; } }
	}

	#endregion

	#region NullKeywordToken

	public sealed class NullKeywordToken : KeywordToken
	{
		public NullKeywordToken (int startPosition, int endPosition) : base (startPosition, endPosition)
		{
		}

		public override string Description { get { return "null"; } }
	}

	#endregion

	#region TrueKeywordToken

	public sealed class TrueKeywordToken : KeywordToken
	{
		public TrueKeywordToken (int startPosition, int endPosition) : base (startPosition, endPosition)
		{
		}

		public override string Description { get { return "true"; } }
	}

	#endregion
}
