/*
 * The '&&' operator from OperatorState's two-character table. Precedence 11 makes it bind tighter
 * than '||' at 12 but looser than equality at 7.
 */
namespace SeldeTec.Evaluator.Tokens.Operators.Logical
{
	/// <summary>
	/// Represents a '&amp;&amp;' operator.
	/// </summary>
	public sealed class LogicalAndToken : BinaryOperatorToken
	{
		public LogicalAndToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}

		public override string Description
		{
			get
			{
				return "&&";
			}
		}

		public override int Precedence
		{
			get
			{
				return 11;
			}
		}
	}
}
