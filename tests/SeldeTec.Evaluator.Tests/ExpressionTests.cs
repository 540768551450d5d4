/*
 * Tests the expression evaluator along the path a caller takes: text is compiled against a
 * resolver that supplies types and variables, then evaluated to a typed result. The theories pin
 * literal typing, operator precedence and short-circuiting, and member and method access. They
 * also pin the inclusive character spans carried by scan and parse errors, and evaluation failures
 * on null.
 */
using System;
using SeldeTec.Evaluator;
using SeldeTec.Evaluator.Parsing;
using SeldeTec.Evaluator.Scanning;
using SeldeTec.Evaluator.Types;
using Xunit;

namespace SeldeTec.Evaluator.Tests
{
	public class Item
	{
		public string Name = "feed";
		public int Count { get { return 2; } }
		public bool Has (string s) { return Name.Contains (s); }
	}

	public class ExpressionTests
	{
		/// <summary>
		/// The keyword types and System.Math, 'item' (an Item) and 'none' (a null Item).
		/// </summary>
		static Expression Expr (string text)
		{
			// A fresh resolver per call keeps the cases independent.
			var resolver = new CompositeResolver ();
			resolver.AddTypeResolver (new CSharpKeywordTypesResolver ());
			resolver.AddTypeResolver (new SingleTypeResolver (typeof (Math)));
			resolver.AddVariableResolver (new SingleVariableResolver ("item", new Item ()));
			// The variable none is given the static type Item, so member access on it type-checks
			// even though its value is null.
			resolver.AddVariableResolver (new SingleVariableResolver ("none", typeof (Item), null));
			return new Expression (text, resolver);
		}

		[Fact]
		public void EvaluatesAnExpressionAsACallerDoes ()
		{
			// This reads as (!Has("x") && Name == "feed") ? PI : 0.0, and both branches being
			// double makes the result type double.
			var expression = Expr ("!item.Has(\"x\") && item.Name == \"feed\" ? System.Math.PI : 0.0");

			Assert.Equal (typeof (double), expression.ResultType);
			Assert.Equal (Math.PI, expression.Evaluate<double> ());
		}

		/// <summary>
		/// Integer literals take the first of int, uint, long and ulong that holds them, as in C#;
		/// for example, 3000000000 is too big for int but fits uint. Suffixes force the type, and
		/// ResultType must equal the value's runtime type.
		/// </summary>
		[Theory]
		[InlineData ("42", 42)]
		[InlineData ("3000000000", 3000000000u)]
		[InlineData ("5000000000", 5000000000L)]
		[InlineData ("10000000000000000000", 10000000000000000000ul)]
		[InlineData ("42L", 42L)]
		[InlineData ("42u", 42u)]
		[InlineData ("42Lu", 42ul)]
		[InlineData ("0x1A", 26)]
		[InlineData ("0xFF", 255)]
		[InlineData ("1.5", 1.5)]
		[InlineData (".5", 0.5)]
		[InlineData ("1.5e-3", 0.0015)]
		[InlineData ("2.5f", 2.5f)]
		[InlineData ("2f", 2f)]
		[InlineData ("\"a b\"", "a b")]
		[InlineData ("@\"a\"\"b\"", "a\"b")]
		[InlineData ("@\"\"\"\"", "\"")]
		[InlineData ("@\"\"", "")]
		[InlineData ("true", true)]
		[InlineData ("false", false)]
		public void LiteralsKeepTheirValueAndType (string text, object expected)
		{
			var expression = Expr (text);

			Assert.Equal (expected, expression.Evaluate<object> ());
			Assert.Equal (expected.GetType (), expression.ResultType);
		}

		[Theory]
		[InlineData ("1 == 1", true)]
		[InlineData ("\"a\" != \"a\"", false)]
		[InlineData ("1 == 1L", false)]
		[InlineData ("null == none", true)]
		[InlineData ("true && !true", false)]
		[InlineData ("false || true && false", false)]
		[InlineData ("false && none.Count == 1", false)]
		[InlineData ("true || none.Count == 1", true)]
		[InlineData ("(true) && false", false)]
		[InlineData ("true || (true) && false", true)]
		[InlineData ("!(false) && true", true)]
		[InlineData ("(item).Count == 2", true)]
		public void OperatorsAndBrackets (string text, bool expected)
		{
			Assert.Equal (expected, Expr (text).Evaluate<bool> ());
		}

		[Theory]
		[InlineData ("(1 == 2) ? \"p\" : \"q\"", "q")]
		[InlineData ("true ? 1 : false ? 2 : 3", 1)]
		[InlineData ("false ? 1 : false ? 2 : 3", 3)]
		[InlineData ("item.Name.Length", 4)]
		[InlineData ("item.Count", 2)]
		[InlineData ("item.Has(\"ee\")", true)]
		[InlineData ("(item.Name).Substring(1, 2)", "ee")]
		[InlineData ("int.MaxValue", int.MaxValue)]
		[InlineData ("string.Concat(\"a\", \"b\")", "ab")]
		[InlineData ("item.Name.Equals(null)", false)]
		[InlineData ("System.Math.Max(2, 3)", 3)]
		[InlineData ("System.Math.E", Math.E)]
		public void ConditionalsAndMembers (string text, object expected)
		{
			Assert.Equal (expected, Expr (text).Evaluate<object> ());
		}

		[Theory]
		[InlineData ("a # b", 2, 2)]
		[InlineData ("\"abc", 0, 3)]
		[InlineData ("1 +- 2", 2, 3)]
		[InlineData ("12x", 0, 2)]
		[InlineData ("1.2.3", 0, 4)]
		[InlineData ("99999999999999999999", 0, 19)]
		public void ScanErrorsCarryTheirSpan (string text, int start, int end)
		{
			var e = Assert.Throws<ScanException> (() => Expr (text).Evaluate<bool> ());

			Assert.Equal (start, e.StartPosition);
			Assert.Equal (end, e.EndPosition);
		}

		[Theory]
		[InlineData ("item item", 5, 8)]
		[InlineData ("foo", 0, 2)]
		[InlineData ("System.Foo", 0, 10)]
		[InlineData ("System.", 6, 6)]
		[InlineData ("(true", 4, 4)]
		[InlineData ("item.Nope", 5, 8)]
		[InlineData ("item.Has(1)", 5, 7)]
		[InlineData ("int.Nope", 4, 7)]
		[InlineData ("1 ? true : false", 2, 2)]
		[InlineData ("true ? 1 : 2L", 5, 5)]
		[InlineData ("item.Count", 0, 9)]
		public void ParseErrorsCarryTheirSpan (string text, int start, int end)
		{
			var e = Assert.Throws<ParseException> (() => Expr (text).Evaluate<bool> ());

			Assert.Equal (start, e.StartPosition);
			Assert.Equal (end, e.EndPosition);
		}

		[Theory]
		[InlineData ("none.Count")]
		[InlineData ("none.Name")]
		[InlineData ("none.Has(\"a\")")]
		public void MemberReadOnNullFailsInEvaluation (string text)
		{
			// Member access on the null none passes type-checking and fails only when evaluated.
			Assert.Throws<EvaluationException> (() => Expr (text).Evaluate<object> ());
		}
	}
}
