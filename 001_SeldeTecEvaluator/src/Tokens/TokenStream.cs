/*
 * Holds lexed tokens for the parser in first-in, first-out order, and the parser peeks at them,
 * pops them or expects a given Token subclass. PushBack adds each token and records where the
 * latest one ends, so end-of-input errors can point at that spot.
 */
namespace SeldeTec.Evaluator.Tokens
{
	using System;
	using System.Collections.Generic;
	using SeldeTec.Evaluator.Parsing;

	// TokenStream exists because it's handy to be able to push tokens back into the lexer.
	public sealed class TokenStream
	{
		/// <summary>
		/// PushBack adds tokens at the tail, so they come out in the order they were pushed.
		/// </summary>
		private Queue<Token> _tokens = new Queue<Token>();


		private int _lastPosition = 0;

		public int LastPosition
		{
			get { return _lastPosition; }
		}

		public void PushBack(Token token)
		{
			_tokens.Enqueue(token);
			// Stores one past the end of the pushed token. A token ending at 7 stores 8, and
			// end-of-input errors then report 8 - 1 = 7.
			_lastPosition = token.EndPosition + 1;
		}

		public bool IsEndOfStream()
		{
			return _tokens.Count == 0;
		}

		/// <summary>
		/// Returns null on an empty queue instead of throwing, and IsNextToken, PeekIf and PeekAs
		/// rely on that.
		/// </summary>
		public Token Peek()
		{
			if (_tokens.Count == 0)
				return null;
			else
				return _tokens.Peek();
		}

		/// <summary>
		/// Unlike Peek, dequeuing an empty queue throws InvalidOperationException, so check
		/// IsEndOfStream first.
		/// </summary>
		public void Pop()
		{
			_tokens.Dequeue();
		}

		public T Pop<T>()
			where T : Token
		{
			// The cast throws InvalidCastException if the head is another subclass, whereas Expect
			// reports a ParseException.
			return (T)_tokens.Dequeue();
		}

		public bool IsNextToken<T>()
			where T : Token
		{
			return (Peek() is T);
		}

		public T PeekIf<T>()
			where T : Token
		{
			return Peek() as T;
		}

		public T PeekAs<T>()
			where T : Token, new()
		{
			var actual = Peek();

			var converted = actual as T;

			if (null == converted)
			{
				// The new instance only supplies the expected token's text for the message.
				var expected = new T();
				if (actual == null)
					throw new ParseException(String.Format("Expected '{0}', but reached end of input.", expected),
						_lastPosition - 1, _lastPosition - 1);
				throw new ParseException(String.Format("Expected '{0}', but found '{1}'.", expected, actual),
					actual.StartPosition, actual.EndPosition);
			}

			return converted;
		}

		/// <summary>
		/// Consumes the head only when it is a T. Otherwise nothing is removed and the
		/// ParseException spans the token that was found.
		/// </summary>
		public T Expect<T>()
			where T : Token, new()
		{
			if (IsNextToken<T>())
				return (T)_tokens.Dequeue();

			var expected = new T();
			var actual = Peek();

			if (actual == null)
				throw new ParseException(String.Format("Expected '{0}', but reached end of input.", expected, actual),
					_lastPosition - 1, _lastPosition - 1);
			else
				throw new ParseException(String.Format("Expected '{0}', but found '{1}'.", expected, actual),
					actual.StartPosition, actual.EndPosition);
		}

		/// <summary>
		/// Used to Expect generated Token subclasses. New() will not work on these.
		/// </summary>
		public T ExpectAbstract<T>(string description)
			where T : Token
		{
			if (IsNextToken<T>())
				return (T)_tokens.Dequeue();

			var actual = Peek();

			if (actual == null)
				throw new ParseException(String.Format("Expected '{0}', but reached end of input.", description, actual),
					_lastPosition - 1, _lastPosition - 1);
			else
				throw new ParseException(String.Format("Expected '{0}', but found '{1}'.", description, actual),
					actual.StartPosition, actual.EndPosition);
		}
	}
}
