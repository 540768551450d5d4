using SeldeTec.Evaluator.Types;

namespace SeldeTec.HtmlBuilder
{
    /// <summary>
    /// Resolve instances of objects.
    /// </summary>
    public abstract class Resolver : CompositeResolver
    {
        /// <summary>
        /// The constructor.
        /// </summary>
        protected Resolver()
        {
            // Every derived resolver starts with the keyword types resolver already registered.
            AddTypeResolver(new CSharpKeywordTypesResolver());
        }
    }
}
