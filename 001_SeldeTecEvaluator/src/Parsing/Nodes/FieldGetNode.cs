using System;
using System.Reflection;

namespace SeldeTec.Evaluator.Parsing.Nodes
{
    /// <summary>
    /// Node for accessing a field on an object.
    /// </summary>
    public sealed class FieldGetNode : Node
    {
        private Node _valueNode;
        private FieldInfo _fieldInfo;

        /// <summary>
        /// Initializes an instance of <see cref="FieldGetNode"/> with an instance of a code object and <see cref="FieldInfo"/>.
        /// </summary>
        /// <param name="valueNode">The code object on which the field to be accessed exists.</param>
        /// <param name="fieldInfo">The <see cref="FieldInfo"/> object representing the field to be accessed.</param>
        public FieldGetNode(Node valueNode, FieldInfo fieldInfo)
        {
            if (valueNode == null)
            {
                throw new ArgumentNullException(nameof(valueNode));
            }

            if (fieldInfo == null)
            {
                throw new ArgumentNullException(nameof(fieldInfo));
            }

            _valueNode = valueNode;
            _fieldInfo = fieldInfo;
        }

        /// <summary>
        /// The field's declared type, fixed at parse time. The runtime value may be of a derived
        /// type.
        /// </summary>
        public override Type ResultType
        {
            get { return _fieldInfo.FieldType; }
        }

        public override object Evaluate()
        {
            object value = _valueNode.Evaluate();

            // A null target is checked here so that the message names the field rather than
            // surfacing a reflection error.
            if (value == null)
            {
                throw new EvaluationException(String.Format("Cannot request field '{0}.{1}' from null reference.", _fieldInfo.DeclaringType.Name, _fieldInfo.Name));
            }

            // The target is evaluated again on every call, so the field is read from the object's
            // current state.
            return _fieldInfo.GetValue(value);
        }
    }
}
