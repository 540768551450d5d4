/*
 * Compares the values of two child nodes for the '!=' operator, evaluating the left side before
 * the right and producing a boolean.
 */
using System;

namespace SeldeTec.Evaluator.Parsing.Nodes.Operators.Equality
{
    public sealed class InequalityNode : Node
    {
        private Node _lhs;
        private Node _rhs;

        public InequalityNode(Node lhs, Node rhs)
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
            object valueLhs = _lhs.Evaluate();
            object valueRhs = _rhs.Evaluate();
            // Negates object.Equals, so a null against a non-null value yields true and two nulls
            // yield false; both sides are always evaluated, with no short-circuit.
            return !object.Equals(valueLhs, valueRhs);
        }
    }
}
