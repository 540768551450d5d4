using System;
using System.Diagnostics.CodeAnalysis;

using SeldeTec.Evaluator.Scanning.States;
using SeldeTec.Evaluator.Tokens;
using Keywords = SeldeTec.Evaluator.Tokens.Keywords;
using Operators = SeldeTec.Evaluator.Tokens.Operators;

namespace SeldeTec.Evaluator.Scanning
{
	/// <summary>
	/// A class that scans a string and produces a set of tokens.
	/// </summary>
	public class Scanner
	{
		/// <summary>
		/// The context provided to states during scanning.
		/// </summary>
		private class Context : State.IContext
		{
			/// <summary>
			/// Keep track of the input so we can retrieve specific items.
			/// </summary>
			private string _input;

			/// <summary>
			/// Associated token stream.
			/// </summary>
			private TokenStream _tokens = new TokenStream();

			/// <summary>
			/// Initialize the context.
			/// </summary>
			/// <param name="input">The input string.</param>
			internal Context (string input)
			{
				_input = input;
			}

			/// <summary>
			/// The associated token stream.
			/// </summary>
			internal TokenStream Tokens { get { return _tokens; } }

			/// <summary>
			/// Add the specified token.
			/// </summary>
			/// <param name="token"></param>
			public void AddToken (Token token)
			{
				_tokens.PushBack (token);
			}

			/// <summary>
			/// The length of the input string.
			/// </summary>
			public int Length { get { return _input.Length; } }

			/// <summary>
			/// Extract a substring from the underlying input.
			/// </summary>
			/// <param name="start">The start position.</param>
			/// <param name="end">The end position, inclusive.</param>
			/// <returns>The specified substring.</returns>
			public string GetSubstring (int start, int end)
			{
				// The end is inclusive, so (2, 4) returns three characters. An end one less than
				// the start returns an empty string.
				return _input.Substring (start, end - start + 1);
			}
		}

		/// <summary>
		/// Tokenize an input stream.
		/// </summary>
		/// <param name="input">A string containing input.</param>
		/// <returns>A collection of tokens.</returns>
		public TokenStream Tokenize (String input)
		{
			// The context owns the token stream that is returned, so every state created below
			// appends to the same list in input order.
			Context context = new Context (input);
			// An IndeterminateState is always asked to process the character at its own start
			// position, so the first one starts at 0.
			State state = new IndeterminateState (context, 0);

			// Process each character.
			//
			for (int p = 0; p < input.Length; p++)
			{
				// Each state sets the next state through the out parameter. A state that is still
				// reading its token hands back itself.
				state.Process (input [p], p, out state);
			}

			// Processing a '\0' for state last state.
			//
			state.Process ('\0', input.Length, out state);

			// Any left-over? This indicates an incomplete token.
			//
			if (state != null)
			{
				// After the '\0' sentinel, every finished path ends in IndeterminateState, which
				// returns null. A non-null state means a token was still open, such as an unclosed
				// string, and the error covers its start to the last character.
				throw new ScanException (
					String.Format ("Incomplete token '{0}'.", context.GetSubstring (state.StartPosition, input.Length - 1)),
					state.StartPosition, input.Length - 1);
			}

			// The input must not be null, because the loop above reads input.Length.
			return context.Tokens;
		}
	}
}
