using SeldeTec.Evaluator.Scanning.States;
using SeldeTec.Evaluator.Tokens;
using Keywords = SeldeTec.Evaluator.Tokens.Keywords;
using Operators = SeldeTec.Evaluator.Tokens.Operators;

namespace SeldeTec.Evaluator.Scanning
{
	/// <summary>
	/// Represents a state of processing of input.
	/// </summary>
	public abstract class State
	{
		/// <summary>
		/// A context for processing state.
		/// </summary>
		public interface IContext
		{
			/// <summary>
			/// Add a token to the underlying token list.
			/// </summary>
			/// <param name="token">The token to add.</param>
			void AddToken (Token token);

			/// <summary>
			/// The length of the string being processed.
			/// </summary>
			int Length { get; }

			/// <summary>
			/// Extract a substring from the underlying input.
			/// </summary>
			/// <param name="start">The start position.</param>
			/// <param name="end">The end position, inclusive.</param>
			/// <returns>The specified substring.</returns>
			string GetSubstring (int start, int end);
		}

		/// <summary>
		/// The processing context.
		/// </summary>
		private IContext _context;

		/// <summary>
		/// The start of the token we're processing.
		/// </summary>
		private int _startPosition;

		/// <summary>
		/// Process the next character.
		/// </summary>
		/// <param name="c">The next character.</param>
		/// <param name="position">The current parsing position.</param>
		/// <param name="state">A state, if a new state is needed. If the old state will suffice, do not return a new state.</param>
		public abstract void Process (char c, int position, out State state);

		/// <summary>
		/// Protected constructor.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="startPosition"></param>
		protected State (IContext context, int startPosition)
		{
			// Every state created during one Tokenize call shares this context, so all states
			// write to one token stream.
			_context = context;
			// The start position never changes after construction. A state that begins a new token
			// creates a new state with the new start. A null state from Process means scanning is
			// over.
			_startPosition = startPosition;
		}

		/// <summary>
		/// Return the current processing context.
		/// </summary>
		protected IContext Context { get { return _context; } }

		/// <summary>
		/// The start position of the token we're working on.
		/// </summary>
		public int StartPosition { get { return _startPosition; } }
	}
}
