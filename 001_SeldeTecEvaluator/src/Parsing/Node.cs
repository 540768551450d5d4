using System;

namespace SeldeTec.Evaluator.Parsing
{
    /// <summary>
    /// Base class for code objects.
    /// </summary>
    public abstract class Node
    {
        /// <summary>
        /// Returns the type of result returned upon evaluation.
        /// </summary>
        public abstract Type ResultType { get; }

        /// <summary>
        /// Evaluates code.
        /// </summary>
        public abstract object Evaluate();

        /// <summary>
        /// Evaluates code coerces result to a specified type.
        /// </summary>
        public T Evaluate<T>()
        {
            // A direct cast with no conversion. A boxed value unboxes only to its exact type, and
            // a null result fails for value types.
            return (T)this.Evaluate();
        }
    }
}
