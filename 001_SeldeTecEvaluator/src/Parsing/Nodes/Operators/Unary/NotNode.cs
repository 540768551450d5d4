using System;

namespace SeldeTec.Evaluator.Parsing.Nodes.Operators.Unary
{
    /// <summary>
    /// Node representing the '!' operator.
    /// </summary>
    public sealed class NotNode : Node
    {
        /// <summary>
        /// Only '!' maps to this node, and its operand is not type-checked until evaluation.
        /// </summary>
        private Node _rhs;

        /// <summary>
        /// Initializes an instance of <see cref="NotNode"/> with an expression that return a boolean value.
        /// </summary>
        /// <param name="rhs">Expected to return a value of type 'bool'.</param>
        public NotNode(Node rhs)
        {
            if (rhs == null)
            {
                throw new ArgumentNullException(nameof(rhs));
            }

            _rhs = rhs;
        }

        public override Type ResultType
        {
            get { return typeof(Boolean); }
        }

        public override object Evaluate()
        {
            // The operand must yield a boxed bool. Null or any other type fails in the cast.
            bool rhsResult = _rhs.Evaluate<bool>();
            return !rhsResult;
        }
    }
}
