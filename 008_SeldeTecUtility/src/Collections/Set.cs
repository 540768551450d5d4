using System.Collections.Generic;

namespace SeldeTec.Utility.Collections
{
    /// <summary>
    /// A set of distinct values, filled from a sequence.
    /// </summary>
    public class Set<T> : HashSet<T>
    {
        public Set(IEnumerable<T> collection)
            : base(collection)
        {
        }
    }
}
