using System;

namespace SeldeTec.Evaluator.Parsing.Nodes
{
    /// <summary>
    /// Node for returning an object's literal value.
    /// </summary>
    public sealed class LiteralNode : Node
    {
        private object _value;

        /// <summary>
        /// Initializes an instance of <see cref="LiteralNode"/> with a literal value to be returned upon evaluation.
        /// </summary>
        /// <param name="value">The literal value to be returned upon evaluation.</param>
        public LiteralNode(object value)
        {
            // Null is rejected because ResultType is taken from the value's runtime type. The null
            // keyword uses NullNode instead.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            _value = value;
        }

        public override Type ResultType
        {
            // The runtime type of the stored value; for example, a boxed int gives Int32.
            get { return _value.GetType(); }
        }

        public override object Evaluate()
        {
            return _value;
        }
    }
}
