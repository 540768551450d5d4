using System.Collections.Generic;

using SeldeTec.Evaluator.Tokens;
using Keywords = SeldeTec.Evaluator.Tokens.Keywords;
using Operators = SeldeTec.Evaluator.Tokens.Operators;

namespace SeldeTec.Evaluator.Scanning.States
{
	/// <summary>
	/// This is the keyword/identifier state.
	/// </summary>
	public sealed class KeywordOrIdentifierState : State
	{
		#region Data members

		/// <summary>
		/// A delegate to create keyword tokens.
		/// </summary>
		private delegate Token CreateToken (int startPosition, int endPosition);

		/// <summary>
		/// Map from names to keywords.
		/// </summary>
		static Dictionary<string, CreateToken> _createMap;
		/// <summary>
		/// This guards the lazy build of the keyword map, which all instances share.
		/// </summary>
		static object _createMapLock = new object ();

		#endregion

		#region Constructors

		public KeywordOrIdentifierState (IContext context, int startPosition)
			: base (context, startPosition)
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Process a character.
		/// </summary>
		/// <param name="c">The character to process.</param>
		/// <param name="position">The current position.</param>
		/// <param name="state">The state to return, if any.</param>
		public override void Process (char c, int position, out State state)
		{
			// If it's a number or a letter or an underscore, keep on going.
			//
			if (char.IsLetterOrDigit (c) || c == '_')
			{
				// Underscores and digits can only continue a name. IndeterminateState enters this
				// state only on a letter.
				state = this;
				return;
			}

			// Parse the string we have.
			//
			string keywordOrIdentifier = this.Context.GetSubstring (this.StartPosition, position - 1);

			// Populate keyword names map.
			//
			EnsureCreateMap ();

			// Add the appropriate type of token.
			//
			if (_createMap.ContainsKey (keywordOrIdentifier))
			{
				// The lookup uses the default case-sensitive comparer, so "True" scans as an
				// identifier and not as a keyword.
				CreateToken t = _createMap [keywordOrIdentifier];
				// The end is position - 1 because the current character ends the name and is not
				// part of it.
				this.Context.AddToken (t (this.StartPosition, position - 1));
			}
			else
			{
				this.Context.AddToken (new IdentifierToken (keywordOrIdentifier, this.StartPosition, position - 1));
			}

			// Always switch back to initial state.
			//
			state = new IndeterminateState (this.Context, position);
			// The terminating character is not consumed. It is processed again from a fresh state,
			// so in "a+b" the '+' starts an operator.
			state.Process (c, position, out state);
		}

		/// <summary>
		/// Initialize the map from keyword names to create method.
		/// </summary>
		private static void EnsureCreateMap ()
		{
			// The map is built and filled under the lock, so concurrent first calls see either no
			// map or a complete one.
			lock (_createMapLock)
			{
				if (_createMap == null)
				{
					// Initialize dictionary.
					//
					_createMap = new Dictionary <string, CreateToken>();

					// "new" produces an operator token, not a KeywordToken.
					_createMap ["new"]		= (s, e) => new Operators.Primary.NewKeywordToken (s, e);
					_createMap ["null"]		= (s, e) => new Keywords.NullKeywordToken (s, e);
					_createMap ["true"]		= (s, e) => new Keywords.TrueKeywordToken (s, e);
					_createMap ["false"]	= (s, e) => new Keywords.FalseKeywordToken (s, e);
				}
			}
		}

		#endregion
	}
}
