namespace SeldeTec.Evaluator.Tokens
{
	/// <summary>
	/// Represents a keyword.
	/// </summary>
	public abstract class KeywordToken : Token
	{
		/// <summary>
		/// This is the base for null, true and false. "new" is produced as an operator token
		/// instead.
		/// </summary>
		protected KeywordToken (int startPosition, int endPosition) : base (startPosition, endPosition)
		{
		}
	}
}
