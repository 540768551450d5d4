/*
 * Reports an error found while turning the input text into tokens, with the start and end
 * positions of the offending text.
 */
using System;

namespace SeldeTec.Evaluator.Scanning
{
    public class ScanException : EvaluatorException
    {
        public ScanException(string message, int startPosition, int endPosition) : this(message, null, startPosition, endPosition) { }

        public ScanException(string message, Exception innerException, int startPosition, int endPosition) : base(message, innerException, startPosition, endPosition) { }
    }
}
