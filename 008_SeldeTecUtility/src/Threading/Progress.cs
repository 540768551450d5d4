using System;

namespace SeldeTec.Utility.Threading
{
    /// <summary>
    /// The progress of a long operation, handed down to the steps that make it up.
    /// </summary>
    public class Progress
    {
        /// <summary>
        /// For a step that reports to no one.
        /// </summary>
        public static readonly Progress Empty = new Progress();
    }
}
