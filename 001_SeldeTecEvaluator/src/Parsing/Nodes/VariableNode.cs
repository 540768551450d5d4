using System;
using SeldeTec.Evaluator.Types;

namespace SeldeTec.Evaluator.Parsing.Nodes
{
    /// <summary>
    /// Node for accessing a local variable in scope.
    /// </summary>
    public sealed class VariableNode : Node
    {
        private ObjectWrapper _wrapper;

        /// <summary>
        /// Initializes an instance of <see cref="VariableNode"/> with an instance of an <see cref="ObjectWrapper"/>.
        /// </summary>
        /// <param name="wrapper">The <see cref="ObjectWrapper"/> object representing the variable to be accessed.</param>
        public VariableNode(ObjectWrapper wrapper)
        {
            if (wrapper == null)
            {
                throw new ArgumentNullException(nameof(wrapper));
            }

            _wrapper = wrapper;
        }

        public override Type ResultType
        {
            // The type the wrapper reports at parse time. Member lookups and overload choices are
            // bound to this type.
            get { return _wrapper.Type; }
        }

        public override object Evaluate()
        {
            // Read from the wrapper at evaluation time, not captured when the tree is built.
            return _wrapper.Value;
        }
    }
}
