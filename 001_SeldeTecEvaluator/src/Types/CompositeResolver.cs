/*
 * Chains type and variable resolvers, asking each in the order it was added and returning the
 * first non-null answer, or null when none matches. Copy gives new lists that share the same
 * resolver objects.
 */
namespace SeldeTec.Evaluator.Types
{
	using System;
	using System.Collections.Generic;

	public class CompositeResolver : ITypeResolver, IVariableResolver
	{
		private List<ITypeResolver> _typeResolvers = new List<ITypeResolver>();
		private List<IVariableResolver> _variableResolvers = new List<IVariableResolver>();

		public bool IsNamespace(string name)
		{
			// Returns true as soon as any type resolver claims the name, and later resolvers are
			// not asked.
			foreach (var resolver in _typeResolvers)
			{
				if (resolver.IsNamespace(name))
					return true;
			}
			return false;
		}

		public Type Resolve(string name)
		{
			foreach (var resolver in _typeResolvers)
			{
				// Earlier resolvers win, so a name known to two resolvers gets the first one's
				// type.
				var result = resolver.Resolve(name);
				if (result != null)
					return result;
			}
			return null;
		}

		public ObjectWrapper ResolveVariable(string name)
		{
			foreach (var resolver in _variableResolvers)
			{
				var result = resolver.ResolveVariable(name);
				if (result != null)
					return result;
			}
			return null;
		}

		public void AddTypeResolver(ITypeResolver typeResolver)
		{
			if (typeResolver == null)
				throw new ArgumentNullException("typeResolver");

			_typeResolvers.Add(typeResolver);
		}

		public void AddVariableResolver(IVariableResolver variableResolver)
		{
			if (variableResolver == null)
				throw new ArgumentNullException("variableResolver");

			_variableResolvers.Add(variableResolver);
		}

		public CompositeResolver Copy()
		{
			var result = new CompositeResolver();

			// The new lists hold the same resolver references, so adding to the copy leaves this
			// instance unchanged.
			result._typeResolvers.AddRange(_typeResolvers);
			result._variableResolvers.AddRange(_variableResolvers);

			return result;
		}
	}
}
