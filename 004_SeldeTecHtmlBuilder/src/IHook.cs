namespace SeldeTec.HtmlBuilder
{
    /// <summary>
    /// A hook method.
    /// </summary>
    public interface IHook
    {
        /// <summary>
        /// Apply a hook method to a value.
        /// </summary>
        /// <param name="value">The original value.</param>
        /// <param name="tag">The current tag under evaluation.</param>
        /// <returns>The updated value.</returns>
        string Apply(string value, object tag);
    }
}
