/*
 * Compares the values of two child nodes for the '==' operator, evaluating the left side before
 * the right and producing a boolean.
 */
using System;

namespace SeldeTec.Evaluator.Parsing.Nodes.Operators.Equality
{
    public sealed class EqualityNode : Node
    {
        private Node _lhs;
        private Node _rhs;

        public EqualityNode(Node lhs, Node rhs)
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
            // object.Equals treats two nulls as equal and otherwise defers to the left value's
            // Equals, so boxed values compare by value: 1 and 1 give true, while 1 and 1L give
            // false because the boxed types differ.
            return object.Equals(valueLhs, valueRhs);
        }
    }
}
