namespace SeldeTec.Evaluator.Types
{
	using System;

	/// <summary>
	/// This interface provides a single method for resolving types by <see cref="string"/> object.
	/// </summary>
	public interface ITypeResolver
	{
		/// <summary>
		/// Resolve a string that represents a namespace.
		/// </summary>
		/// <param name="name">The full or partial name of the namespace to resolve.</param>
		/// <returns>True if the namespace was resolved or false otherwise.</returns>
		bool IsNamespace(string name);

		/// <summary>
		/// Resolve a string that repesents a type.
		/// </summary>
		/// <param name="name">The full or partial name of the type to resolve.</param>
		/// <returns>The <see cref="System.Type"/> object corresponding to the specified name
		/// or null if the name could not be resolved.</returns>
		Type Resolve(string name);
	}
	
	/// <summary>
	/// This interface provides a single method for getting a wrapped object from a string.
	/// </summary>
	public interface IVariableResolver
	{
		/// <summary>
		/// Resolve a variable name to a wrapped object.
		/// </summary>
		/// <param name="name">The name of the variable to resolve.</param>
		/// <returns>A wrapped object for that variable or null if the variable could not be resolved.</returns>
		ObjectWrapper ResolveVariable(string name);
	}
}
