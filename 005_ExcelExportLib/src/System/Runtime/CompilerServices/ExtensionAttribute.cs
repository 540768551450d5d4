/*
 * Declares the attribute that the C# compiler uses to mark extension methods, such as those in
 * Utils.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class ExtensionAttribute : Attribute
    {
        public ExtensionAttribute() { }
    }
}
