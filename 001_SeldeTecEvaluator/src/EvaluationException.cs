/*
 * Reports failures raised while evaluating an already parsed expression, with both input positions
 * left at -1.
 */
using System;

namespace SeldeTec.Evaluator
{
    public class EvaluationException : EvaluatorException
    {
        public EvaluationException(string message) : this(message, null)
        {
        }

        public EvaluationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
