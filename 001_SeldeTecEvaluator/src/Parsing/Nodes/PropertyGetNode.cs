using System;
using System.Reflection;

namespace SeldeTec.Evaluator.Parsing.Nodes
{
    /// <summary>
    /// Node for accessing a property on an object.
    /// </summary>
    public sealed class PropertyGetNode : Node
    {
        private Node _valueNode;
        private PropertyInfo _propertyInfo;

        /// <summary>
        /// Initializes an instance of <see cref="PropertyGetNode"/> with an instance of a code object and <see cref="PropertyInfo"/>.
        /// </summary>
        /// <param name="valueNode">The code object on which the property to be accessed exists.</param>
        /// <param name="propertyInfo">The <see cref="PropertyInfo"/> object representing the property to be accessed.</param>
        public PropertyGetNode(Node valueNode, PropertyInfo propertyInfo)
        {
            if (valueNode == null)
            {
                throw new ArgumentNullException(nameof(valueNode));
            }

            if (propertyInfo == null)
            {
                throw new ArgumentNullException(nameof(propertyInfo));
            }

            _valueNode = valueNode;
            _propertyInfo = propertyInfo;
        }

        /// <summary>
        /// The property's declared type, fixed at parse time. The runtime value may be of a derived
        /// type.
        /// </summary>
        public override Type ResultType
        {
            get { return _propertyInfo.PropertyType; }
        }

        public override object Evaluate()
        {
            object value = _valueNode.Evaluate();

            // A null target is checked here so that the message names the property rather than
            // surfacing a reflection error.
            if (value == null)
            {
                throw new EvaluationException(String.Format("Cannot invoke property '{0}.{1}' on null reference.", _propertyInfo.DeclaringType.Name, _propertyInfo.Name));
            }

            // The getter runs on every evaluation. An exception from the getter arrives wrapped in
            // a TargetInvocationException.
            return _propertyInfo.GetValue(value);
        }
    }
}
