/*
 * Common base for scan, parse and evaluation errors, recording the span of input text that the
 * error refers to.
 */
using System;

namespace SeldeTec.Evaluator
{
    public abstract class EvaluatorException : Exception
    {
        private int _startPosition;
        private int _endPosition;

        protected EvaluatorException(string message, Exception innerException, int startPosition, int endPosition) : base(message, innerException)
        {
            _startPosition = startPosition;
            _endPosition = endPosition;
        }

        protected EvaluatorException(string message, Exception innerException) : base(message, innerException)
        {
            // -1 marks that no input position is known, as for errors raised while evaluating
            // rather than parsing.
            _startPosition = -1;
            _endPosition = -1;
        }

        public int StartPosition
        {
            get { return _startPosition; }
        }

        public int EndPosition
        {
            get { return _endPosition; }
        }
    }
}
