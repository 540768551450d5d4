using System;

namespace SeldeTec.Evaluator.Parsing.Nodes
{
    /// <summary>
    /// Node for returning the boolean value <see cref="Boolean.FalseString"/>.
    /// </summary>
    public sealed class FalseNode : Node
    {
        public override Type ResultType
        {
            // Always Boolean, so the parser can match it against bool parameters and the '?:'
            // selector check.
            get { return typeof(Boolean); }
        }

        public override object Evaluate()
        {
            return false;
        }
    }
}
