using System;
using System.Reflection;

namespace SeldeTec.Evaluator.Parsing.Nodes
{
    /// <summary>
    /// Node for invoking a static method with arguments on an object.
    /// </summary>
    public sealed class StaticMethodNode : Node
    {
        private MethodInfo _methodInfo;
        private Node[] _argumentNodes;

        /// <summary>
        /// Initializes an instance of <see cref="StaticMethodNode"/> with method information and argument collection.
        /// </summary>
        /// <param name="methodInfo">The method information used to invoke the method.</param>
        /// <param name="argumentNodes">The argument list to use in the method invocation.</param>
        public StaticMethodNode(MethodInfo methodInfo, Node[] argumentNodes)
        {
            if (methodInfo == null)
            {
                throw new ArgumentNullException(nameof(methodInfo));
            }

            if (argumentNodes == null)
            {
                throw new ArgumentNullException(nameof(argumentNodes));
            }

            _methodInfo = methodInfo;
            _argumentNodes = argumentNodes;
        }

        /// <summary>
        /// The declared return type. A void method gives typeof(void), and Invoke returns null.
        /// </summary>
        public override Type ResultType
        {
            get { return _methodInfo.ReturnType; }
        }

        public override object Evaluate()
        {
            // Arguments are evaluated left to right on every call. No parameters means an empty
            // array.
            object[] arguments = new object[_argumentNodes.Length];

            for (int i = 0; i < _argumentNodes.Length; i++)
            {
                arguments[i] = _argumentNodes[i].Evaluate();
            }

            // Null instance for a static call. Exceptions from the method arrive wrapped in a
            // TargetInvocationException.
            return _methodInfo.Invoke(null, arguments);
        }
    }
}
