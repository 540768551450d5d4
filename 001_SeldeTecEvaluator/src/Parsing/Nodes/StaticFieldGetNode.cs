using System;
using System.Reflection;

namespace SeldeTec.Evaluator.Parsing.Nodes
{
    /// <summary>
    /// Node for accessing a static field on an object.
    /// </summary>
    public sealed class StaticFieldGetNode : Node
    {
        private FieldInfo _fieldInfo;

        /// <summary>
        /// Initializes an instance of <see cref="StaticFieldGetNode"/> with an instance of a <see cref="FieldInfo"/>.
        /// </summary>
        /// <param name="fieldInfo">The <see cref="FieldInfo"/> object representing the field to be accessed.</param>
        public StaticFieldGetNode(FieldInfo fieldInfo)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException(nameof(fieldInfo));
            }

            _fieldInfo = fieldInfo;
        }

        /// <summary>
        /// The field's declared type, used by the parser for further member lookups and overload
        /// matching.
        /// </summary>
        public override Type ResultType
        {
            get { return _fieldInfo.FieldType; }
        }

        public override object Evaluate()
        {
            // Reflection takes a null instance for static fields. The value is read at each
            // evaluation, not at parse time.
            return _fieldInfo.GetValue(null);
        }
    }
}
