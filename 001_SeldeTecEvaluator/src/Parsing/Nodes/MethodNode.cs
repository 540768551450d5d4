using System;
using System.Reflection;

namespace SeldeTec.Evaluator.Parsing.Nodes
{
    /// <summary>
    /// Node for invoking a method with arguments on an object.
    /// </summary>
    public sealed class MethodNode : Node
    {
        private Node _valueNode;
        private MethodInfo _methodInfo;
        private Node[] _argumentNodes;

        /// <summary>
        /// Initializes an instance of <see cref="MethodNode"/> with an object, method information and argument collection.
        /// </summary>
        /// <param name="valueNode">The node containing an object that exposes the method.</param>
        /// <param name="methodInfo">The method information used to invoke the method.</param>
        /// <param name="argumentNodes">The argument list to use in the method invocation.</param>
        public MethodNode(Node valueNode, MethodInfo methodInfo, Node[] argumentNodes)
        {
            if (valueNode == null)
            {
                throw new ArgumentNullException(nameof(valueNode));
            }

            if (methodInfo == null)
            {
                throw new ArgumentNullException(nameof(methodInfo));
            }

            if (argumentNodes == null)
            {
                throw new ArgumentNullException(nameof(argumentNodes));
            }

            _valueNode = valueNode;
            _methodInfo = methodInfo;
            _argumentNodes = argumentNodes;
        }

        /// <summary>
        /// The declared return type. A void method gives typeof(void), and Invoke then returns
        /// null.
        /// </summary>
        public override Type ResultType
        {
            get { return _methodInfo.ReturnType; }
        }

        public override object Evaluate()
        {
            // The target is evaluated before any argument, so its side effects come first.
            object value = _valueNode.Evaluate();

            if (value == null)
            {
                // Checked before the arguments run, so no argument is evaluated against a null
                // target.
                throw new EvaluationException(String.Format("Cannot invoke method '{0}.{1}' on null reference.", _methodInfo.DeclaringType.Name, _methodInfo.Name));
            }

            object[] arguments = new object[_argumentNodes.Length];

            // Arguments are evaluated left to right on every call. A method with no parameters
            // gets an empty array.
            for (int i = 0; i < _argumentNodes.Length; i++)
            {
                arguments[i] = _argumentNodes[i].Evaluate();
            }

            // An exception thrown inside the method arrives wrapped in a
            // TargetInvocationException.
            return _methodInfo.Invoke(value, arguments);
        }
    }
}
