namespace SeldeTec.Evaluator.Parsing.Nodes.Operators
{
    /// <summary>
    /// Node representing the '?:' operator.
    /// </summary>
    public sealed class ConditionalNode : Node
    {
        private Node _selector;
        private Node _ifTrue;
        private Node _ifFalse;

        /// <summary>
        /// Initializes an instance of <see cref="Node"/> with an expression that evaluates to 'true' or 'false',
        /// an expression to return if true, and an expression to return if false.
        /// </summary>
        /// <param name="selector">The expression that indicates whether to evaluate the 'ifTrue' expression or the 'ifFalse' expression.</param>
        /// <param name="ifTrue">The expression to evaluate and return, if 'selector' is true.</param>
        /// <param name="ifFalse">The expression to evaluate and return, if 'selector' is false.</param>
        public ConditionalNode(Node selector, Node ifTrue, Node ifFalse)
        {
            if (selector == null)
            {
                throw new System.ArgumentNullException("selector");
            }

            if (ifTrue == null)
            {
                throw new System.ArgumentNullException("ifTrue");
            }

            if (ifFalse == null)
            {
                throw new System.ArgumentNullException("ifFalse");
            }

            _selector = selector;
            _ifTrue = ifTrue;
            _ifFalse = ifFalse;
        }

        /// <summary>
        /// Uses the true branch's type. The parser builds this node only when both branches report
        /// the same type.
        /// </summary>
        public override System.Type ResultType
        {
            get { return _ifTrue.ResultType; }
        }

        public override object Evaluate()
        {
            // The selector must yield a boxed bool, or the cast fails.
            bool result = _selector.Evaluate<bool>();

            // Only the chosen branch is evaluated; the other one never runs, so its side effects
            // and errors never happen.
            if (result)
            {
                return _ifTrue.Evaluate();
            }
            else
            {
                return _ifFalse.Evaluate();
            }
        }
    }
}
