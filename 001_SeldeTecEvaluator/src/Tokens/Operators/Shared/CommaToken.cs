/*
 * The ',' separator, added by IndeterminateState. Unlike the other Shared tokens it derives from
 * Token directly, so it has no Precedence.
 */
namespace SeldeTec.Evaluator.Tokens.Operators.Shared
{
	/// <summary>
	/// Represents a ',' token.
	/// </summary>
	public sealed class CommaToken : Token
	{
		public CommaToken ()
		{
		}

		public CommaToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}

		public override string Description
		{
			get
			{
				return ",";
			}
		}
	}
}
