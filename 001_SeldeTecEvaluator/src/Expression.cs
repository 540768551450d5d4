using System;
using SeldeTec.Evaluator.Parsing;
using SeldeTec.Evaluator.Scanning;
using SeldeTec.Evaluator.Tokens;
using SeldeTec.Evaluator.Types;

namespace SeldeTec.Evaluator
{
    /// <summary>
    /// Evaluates an expression made up of built-in value types and reference types.
    /// </summary>
    public class Expression
    {
        private string _input;
        /// <summary>
        /// Built on first use and then reused by every later call to ResultType or Evaluate.
        /// </summary>
        private Parsing.Node _node;
        private ITypeResolver _typeResolver;
        private IVariableResolver _variableResolver;

        /// <summary>
        /// Initializes an instance of an <see cref="Expression"/> with input and a composite object resolver.
        /// </summary>
        /// <param name="input">The input to the expression evaluation.</param>
        /// <param name="resolver">The composite resolver.</param>
        public Expression(string input, CompositeResolver resolver) : this(input, (ITypeResolver)resolver, (IVariableResolver)resolver) { }

        /// <summary>
        /// Initializes an instance of an <see cref="Expression"/> with input, a type resolver and a variable resolver.
        /// </summary>
        /// <param name="input">The input to the expression evaluation.</param>
        /// <param name="typeResolver">The <see cref="ITypeResolver"/> used to resolve objects of type <see cref="System.Type"/> referenced in code.</param>
        /// <param name="variableResolver">The <see cref="IVariableResolver"/> used to resolve non-type objects referenced in code.</param>
        public Expression(string input, ITypeResolver typeResolver, IVariableResolver variableResolver)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            if (typeResolver == null)
            {
                throw new ArgumentNullException(nameof(typeResolver));
            }

            if (variableResolver == null)
            {
                throw new ArgumentNullException(nameof(variableResolver));
            }

            _input = input;
            _typeResolver = typeResolver;
            _variableResolver = variableResolver;
        }

        /// <summary>
        /// Returns the type to which code evaluates.
        /// </summary>
        public Type ResultType
        {
            get
            {
                // Reading the type forces scanning and parsing, so this getter can throw scan or
                // parse errors.
                EnsureNode();
                return _node.ResultType;
            }
        }

        /// <summary>
        /// Evaluates the expression if the result is of a specified type.
        /// </summary>
        /// <typeparam name="T">The type to which the result should be coerced, if possible.</typeparam>
        /// <returns>The result of the expression evaluation.</returns>
        public T Evaluate<T>()
        {
            EnsureNode();

            // A null ResultType, as from the null literal, skips this check, so only the cast
            // below decides whether the result fits T.
            if (_node.ResultType != null && !typeof(T).IsAssignableFrom(_node.ResultType))
            {
                // The span covers the whole input, from index 0 to the last character.
                throw new ParseException(String.Format("Expression '{1}' does not return an object of type '{0}'.", typeof(T).FullName, _input), 0, _input.Length - 1);
            }

            // Plain cast, not a conversion: a boxed int does not unbox as long, and a null result
            // fails when T is a value type.
            return (T)_node.Evaluate();
        }

        /// <summary>
        /// Returns an instance of <see cref="Scanning.Scanner"/> used to tokenize the input using operators.
        /// </summary>
        /// <returns>An instance of <see cref="Scanning.Scanner"/>.</returns>
        protected virtual Scanner CreateScanner()
        {
            // Overridable so a subclass can supply a scanner with other tokens.
            return new Scanner();
        }

        /// <summary>
        /// Returns an instance of <see cref="Parsing.Parser"/> for parsing a stream of <see cref="Token"/> objects.
        /// </summary>
        /// <returns>An instance of <see cref="Parsing.Parser"/>.</returns>
        protected virtual Parser CreateParser(TokenStream tokenStream)
        {
            // Overridable so a subclass can supply a parser. The parser shares this expression's
            // resolvers.
            return new Parser(tokenStream, _typeResolver, _variableResolver);
        }

        /// <summary>
        /// Ensures that node has been initialized.
        /// </summary>
        private void EnsureNode()
        {
            // If scanning or parsing throws, _node stays null and the next call starts again from
            // the text.
            if (_node == null)
            {
                Scanner scanner = CreateScanner();
                TokenStream tokenStream = scanner.Tokenize(_input);
                Parser parser = CreateParser(tokenStream);
                _node = parser.CreateExpression();
            }
        }
    }
}
