using System;

namespace SeldeTec.Evaluator.Parsing.Nodes.Operators.Logical
{
    /// <summary>
    /// Node representing the '||' operator.
    /// </summary>
    public sealed class LogicalOrNode : Node
    {
        /// <summary>
        /// Operand types are not checked when the node is built. Only the cast during evaluation
        /// enforces bool.
        /// </summary>
        private Node _lhs;
        private Node _rhs;

        /// <summary>
        /// Initializes an instance of <see cref="LogicalOrNode"/> with expressions representing the left- and right-hand side of 
        /// a '||' operator.
        /// </summary>
        /// <param name="lhs">Expected to return a value of type 'bool'.</param>
        /// <param name="rhs">Expected to return a value of type 'bool'.</param>
        public LogicalOrNode(Node lhs, Node rhs)
        {
            if (lhs == null)
            {
                throw new ArgumentNullException(nameof(lhs));
            }

            if (rhs == null)
            {
                throw new ArgumentNullException(nameof(rhs));
            }

            _lhs = lhs;
            _rhs = rhs;
        }

        public override Type ResultType
        {
            get { return typeof(Boolean); }
        }

        public override object Evaluate()
        {
            // The left side must yield a boxed bool. Null or any other type fails in the cast.
            bool lhsResult = _lhs.Evaluate<bool>();

            // short-circuit operator means we don't evaluate rhs if lhs is true
            if (lhsResult == true)
            {
                return true;
            }

            // Reached only when the left side is false, so the right side alone decides the
            // result.
            bool rhsResult = _rhs.Evaluate<bool>();
            return rhsResult;
        }
    }
}
