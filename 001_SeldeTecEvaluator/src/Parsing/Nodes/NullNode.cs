using System;

namespace SeldeTec.Evaluator.Parsing.Nodes
{
    /// <summary>
    /// Node for retrieving a null reference.
    /// </summary>
    public sealed class NullNode : Node
    {
        public override Type ResultType
        {
            // No static type. Expression.Evaluate skips its type check when it sees null here.
            get { return null; }
        }

        public override object Evaluate()
        {
            return null;
        }
    }
}
