/*
 * Reports a syntax or name-resolution error at a span of the input, taken either from explicit
 * positions or from a token.
 */
using System;
using SeldeTec.Evaluator.Tokens;

namespace SeldeTec.Evaluator.Parsing
{
    public class ParseException : EvaluatorException
    {
        public ParseException(string message, int startPosition, int endPosition) : this(message, null, startPosition, endPosition) { }

        /// <summary>
        /// Copies the token's start and end positions, so the token must not be null.
        /// </summary>
        public ParseException(string message, Token token) : this(message, null, token.StartPosition, token.EndPosition) { }

        public ParseException(string message, Exception innerException, int startPosition, int endPosition) : base(message, innerException, startPosition, endPosition) { }
    }
}
