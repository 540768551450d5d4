using System;

namespace SeldeTec.Utility.Serialization.Streaming
{
    /// <summary>
    /// Marks a class or struct that registers its own stream type handlers in a static
    /// <c>RegisterTypeHandler()</c> method (usually private). <see cref="TypeHandlers"/> finds the
    /// marked types by reflection in the loaded assemblies and calls that method before it looks
    /// up a handler, so nothing else needs to call it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class AutoRegisterTypeHandlerAttribute : Attribute
    {
    }
}
