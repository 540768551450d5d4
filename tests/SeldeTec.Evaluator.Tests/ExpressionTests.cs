using SeldeTec.Evaluator;
using SeldeTec.Evaluator.Types;
using Xunit;

namespace SeldeTec.Evaluator.Tests
{
	public class ExpressionTests
	{
		[Fact]
		public void Smoke ()
		{
			var resolver = new CompositeResolver ();
			resolver.AddTypeResolver (new CSharpKeywordTypesResolver ());
			Assert.True (new Expression ("true", resolver).Evaluate<bool> ());
		}
	}
}
