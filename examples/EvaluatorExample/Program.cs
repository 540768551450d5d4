using System;
using SeldeTec.Evaluator;
using SeldeTec.Evaluator.Types;

namespace EvaluatorExample
{
	/// <summary>
	/// Evaluates the expression given on the command line, with the C# keyword types and
	/// System.Math resolvable and each name=value argument as a variable.
	/// </summary>
	class Program
	{
		static int Main (string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine ("usage: EvaluatorExample <expression> [name=value ...]");
				return 2;
			}

			var types = new CompositeResolver ();
			types.AddTypeResolver (new CSharpKeywordTypesResolver ());
			types.AddTypeResolver (new SingleTypeResolver (typeof (Math)));

			var resolver = types.Copy ();

			for (int i = 1; i < args.Length; i++)
			{
				int eq = args [i].IndexOf ('=');
				if (eq <= 0)
				{
					Console.Error.WriteLine ("not a name=value variable: {0}", args [i]);
					return 2;
				}

				resolver.AddVariableResolver (new SingleVariableResolver (args [i].Substring (0, eq), ReadValue (args [i].Substring (eq + 1), types)));
			}

			var expression = new Expression (args [0], resolver);

			try
			{
				object result = expression.Evaluate<object> ();
				Type type = expression.ResultType;
				Console.WriteLine ("{0} ({1})", result ?? "null", type == null ? "null" : type.FullName);
				return 0;
			}
			catch (EvaluatorException e)
			{
				Console.WriteLine ("{0}: {1}", e.GetType ().Name, e.Message);
				if (e.StartPosition >= 0)
				{
					Console.WriteLine ("  {0}", args [0]);
					Console.WriteLine ("  {0}{1}  (positions {2} to {3})", new string (' ', e.StartPosition),
						new string ('^', Math.Max (1, Math.Min (e.EndPosition, args [0].Length - 1) - e.StartPosition + 1)), e.StartPosition, e.EndPosition);
				}
				return 1;
			}
			catch (Exception e)
			{
				// Operators that scan but are not evaluated, such as '+', fail outside the
				// evaluator's own exceptions.
				Console.WriteLine ("{0}: {1}", e.GetType ().Name, e.Message);
				return 1;
			}
		}

		/// <summary>
		/// A value is read as an expression itself (42, 1.5, true, "text", int.MaxValue);
		/// anything that does not evaluate is taken as plain text.
		/// </summary>
		static object ReadValue (string text, CompositeResolver types)
		{
			try
			{
				object value = new Expression (text, types).Evaluate<object> ();
				return value ?? text;
			}
			catch (Exception)
			{
				return text;
			}
		}
	}
}
