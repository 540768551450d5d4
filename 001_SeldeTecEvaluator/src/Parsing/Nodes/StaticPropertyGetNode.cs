using System;
using System.Reflection;

namespace SeldeTec.Evaluator.Parsing.Nodes
{
    /// <summary>
    /// Node for accessing a static property on an object.
    /// </summary>
    public sealed class StaticPropertyGetNode : Node
    {
        private PropertyInfo _propertyInfo;

        /// <summary>
        /// Initializes an instance of <see cref="StaticPropertyGetNode"/> with an instance of a <see cref="PropertyInfo"/>.
        /// </summary>
        /// <param name="propertyInfo">The <see cref="PropertyInfo"/> object representing the property to be accessed.</param>
        public StaticPropertyGetNode(PropertyInfo propertyInfo)
        {
            if (propertyInfo == null)
            {
                throw new ArgumentNullException(nameof(propertyInfo));
            }

            _propertyInfo = propertyInfo;
        }

        /// <summary>
        /// The property's declared type, used by the parser for further member lookups.
        /// </summary>
        public override Type ResultType
        {
            get { return _propertyInfo.PropertyType; }
        }

        public override object Evaluate()
        {
            // Null instance for a static getter. The getter runs at each evaluation, and its
            // exceptions arrive wrapped in a TargetInvocationException.
            return _propertyInfo.GetValue(null);
        }
    }
}
