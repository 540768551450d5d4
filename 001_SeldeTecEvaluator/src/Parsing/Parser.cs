/*
 * Turns a token stream into a tree of Node objects by recursive descent with precedence climbing,
 * resolving names and members through reflection while parsing so each node already knows its
 * result type. CreateExpression is the entry point: CreateExpressionNode reads one term (keyword,
 * identifier, literal, unary operator or bracketed expression), then repeatedly calls
 * CreateObjectExpression to extend it with member access, binary operators or '?:'. Identifiers
 * are looked up first as variables through the variable resolver, then as types or dotted
 * namespaces through the type resolver. All parse methods consume from the shared token stream, so
 * their order of Peek, Pop and Expect calls decides what is parsed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SeldeTec.Evaluator.Parsing.Nodes;
using SeldeTec.Evaluator.Parsing.Nodes.Operators;
using SeldeTec.Evaluator.Parsing.Nodes.Operators.Equality;
using SeldeTec.Evaluator.Parsing.Nodes.Operators.Logical;
using SeldeTec.Evaluator.Parsing.Nodes.Operators.Unary;
using SeldeTec.Evaluator.Tokens;
using SeldeTec.Evaluator.Tokens.Keywords;
using SeldeTec.Evaluator.Tokens.Operators;
using SeldeTec.Evaluator.Tokens.Operators.Conditional;
using SeldeTec.Evaluator.Tokens.Operators.Primary;
using SeldeTec.Evaluator.Tokens.Operators.Shared;
using SeldeTec.Evaluator.Types;

namespace SeldeTec.Evaluator.Parsing
{
    /// <summary>
    /// Parses a stream of tokens to return a node tree suitable for evaluation.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// The starting precedence, which is also the most 'loose'.
        /// </summary>
        private const int _startPrecedence = 99;

        /// <summary>
        /// Shared cursor over the tokens; every parse method advances it, so nodes are built
        /// strictly left to right.
        /// </summary>
        private TokenStream _tokenStream;
        private ITypeResolver _typeResolver;
        private IVariableResolver _variableResolver;

        /// <summary>
        /// Uses the single composite resolver for both variable and type lookups.
        /// </summary>
        public Parser(TokenStream tokenStream, CompositeResolver compositeResolver)
        {
            if (tokenStream == null)
            {
                throw new ArgumentNullException(nameof(tokenStream));
            }

            if (compositeResolver == null)
            {
                throw new ArgumentNullException(nameof(compositeResolver));
            }

            _tokenStream = tokenStream;
            _typeResolver = compositeResolver;
            _variableResolver = compositeResolver;
        }

        public Parser(TokenStream tokenStream, ITypeResolver typeResolver, IVariableResolver variableResolver)
        {
            if (tokenStream == null)
            {
                throw new ArgumentNullException(nameof(tokenStream));
            }

            if (typeResolver == null)
            {
                throw new ArgumentNullException(nameof(typeResolver));
            }

            if (variableResolver == null)
            {
                throw new ArgumentNullException(nameof(variableResolver));
            }

            _tokenStream = tokenStream;
            _typeResolver = typeResolver;
            _variableResolver = variableResolver;
        }

        /// <summary>
        /// Parses the whole stream as one expression and rejects leftover tokens, so input such as
        /// 'a b' or 'a )' fails at the first unconsumed token instead of being ignored.
        /// </summary>
        public Node CreateExpression()
        {
            Node node = CreateExpressionNode(_startPrecedence);

            if (!_tokenStream.IsEndOfStream())
            {
                throw new ParseException("End of expression expected.", _tokenStream.Peek());
            }

            return node;
        }

        /// <summary>
        /// Precedence is an upper bound: lower numbers bind tighter, and only operators whose
        /// precedence number is at most this value are absorbed here, looser ones being left for
        /// the caller. For example, with a bound of 5 an operator of precedence 7 ends this call.
        /// </summary>
        protected virtual Node CreateExpressionNode(int precedence)
        {
            // Reached when no token is left where a term is required, as in an empty input or one
            // ending with '&&'; the error points at the last position.
            if (_tokenStream.Peek() == null)
            {
                throw new ParseException("Expecting an expression.", _tokenStream.LastPosition, _tokenStream.LastPosition);
            }

            // First, get either an identifier, a literal, a unary operator or '('
            Node node;

            if (_tokenStream.IsNextToken<NullKeywordToken>())
            {
                _tokenStream.Pop();
                node = new NullNode();
            }
            else if (_tokenStream.IsNextToken<TrueKeywordToken>())
            {
                _tokenStream.Pop();
                node = new TrueNode();
            }
            else if (_tokenStream.IsNextToken<FalseKeywordToken>())
            {
                _tokenStream.Pop();
                node = new FalseNode();
            }
            else if (_tokenStream.IsNextToken<IdentifierToken>())
            {
                node = CreateIdentifierExpression(precedence);
            }
            else if (_tokenStream.IsNextToken<LiteralToken>())
            {
                node = CreateLiteralExpression(precedence);
            }
            else if (_tokenStream.IsNextToken<UnaryOperatorToken>())
            {
                node = CreateUnaryExpression(precedence);
            }
            else if (_tokenStream.IsNextToken<OpenRoundBracketToken>())
            {
                // Brackets restart at the loosest precedence so any operator may appear inside;
                // after the closing bracket the loop below continues at the caller's precedence,
                // which lets '(a || b) && c' use the bracket as a single operand.
                _tokenStream.Pop();
                Node expressionNode = CreateExpressionNode(_startPrecedence);
                _tokenStream.Expect<CloseRoundBracketToken>();
                node = expressionNode;
            }
            else
            {
                // Tokens that cannot start a term, such as a binary operator or ')', end parsing
                // here.
                throw new ParseException(String.Format("Invalid expression term '{0}'.", _tokenStream.Peek()), _tokenStream.Peek());
            }

            // Next, look for expressions acting on the resulting type
            while (true)
            {
                // Keeps extending the node with member access and operators until the next token
                // cannot extend it; CreateObjectExpression signals this by returning the same node
                // instance, which is why the check below compares references.
                if (_tokenStream.IsEndOfStream())
                {
                    return node;
                }

                Node objectNode = CreateObjectExpression(node, precedence);

                if (objectNode == node)
                {
                    return node;
                }

                node = objectNode;
            }
        }

        /// <summary>
        /// Variables shadow types: a name the variable resolver knows is never tried as a type.
        /// Otherwise the name must be a type or the start of a dotted namespace path, and in both
        /// cases a '.' and a static member must follow, so a bare type name is an error.
        /// </summary>
        protected virtual Node CreateIdentifierExpression(int precedence)
        {
            IdentifierToken token = _tokenStream.PeekAs<IdentifierToken>();
            string identifier = token.Identifier;

            // First, look for variables specified in the code context
            ObjectWrapper wrapper = _variableResolver.ResolveVariable(identifier);

            if (wrapper != null)
            {
                _tokenStream.Pop();
                VariableNode variableNode = new VariableNode(wrapper);
                return CreateObjectExpression(variableNode, precedence);
            }
            else
            {
                Type type = _typeResolver.Resolve(identifier);

                if (type != null)
                {
                    // For a directly resolved type the identifier is popped here, while in the
                    // namespace case ParseType consumes it itself.
                    _tokenStream.Pop();
                }
                else if (_typeResolver.IsNamespace(identifier))
                {
                    type = ParseType();
                }

                if (type != null)
                {
                    return CreateStaticInvocationExpression(type);
                }

                throw new ParseException(String.Format("The name '{0}' does not exist in the current context.", identifier), token);
            }
        }

        /// <summary>
        /// Tries, in order, member access, a binary operator and '?:'. Member access after a period
        /// is taken regardless of precedence, so '.' binds tighter than every operator. Returns
        /// objectNode unchanged when nothing applies.
        /// </summary>
        protected virtual Node CreateObjectExpression(Node objectNode, int precedence)
        {
            // First, look for field or property on an object
            if (_tokenStream.IsNextToken<PeriodToken>())
            {
                _tokenStream.Pop();
                return CreateObjectInvocationExpression(objectNode);
            }

            // Next, look for binary operator
            BinaryOperatorToken binaryOperatorToken = _tokenStream.PeekIf<BinaryOperatorToken>();

            if (binaryOperatorToken != null)
            {
                // An operator looser than the current bound is left for an outer call to handle.
                if (binaryOperatorToken.Precedence > precedence)
                {
                    return objectNode;
                }

                _tokenStream.Pop();
                // Only '==', '!=', '&&' and '||' have creators in the map, keyed by the token's
                // Description.
                Operators.CreateBinaryNode binaryOperatorCreator = Operators.CreateBinaryMap[binaryOperatorToken.Description];
                // The right side is parsed with the operator's own precedence, and an operator of
                // equal precedence passes the check above, so chains group to the right: 'a == b
                // == c' becomes a == (b == c).
                Node rhsNode = CreateExpressionNode(binaryOperatorToken.Precedence);
                Node binaryNode = binaryOperatorCreator(objectNode, rhsNode);
                return binaryNode;
            }

            // Next, look for conditional operator
            ConditionalQuestionToken conditionalQuestionToken = _tokenStream.PeekIf<ConditionalQuestionToken>();

            if (conditionalQuestionToken != null)
            {
                // A conditional operator of lower precedence (higher number, such as 1) than the current
                // precendece should not be handled here.

                if (conditionalQuestionToken.Precedence > precedence)
                {
                    return objectNode;
                }

                // Then, is a valid conditional operator.

                _tokenStream.Pop();
                // Both branches are parsed at the conditional's precedence and the colon must
                // follow the first; the type checks run only after both branches are read, so a
                // syntax error in a branch is reported before a type error.
                Node ifTrueNode = CreateExpressionNode(conditionalQuestionToken.Precedence);
                _tokenStream.Expect<ConditionalColonToken>();
                Node ifFalseNode = CreateExpressionNode(conditionalQuestionToken.Precedence);

                // The condition must be statically typed bool and the two branches must have
                // exactly the same result type; no conversion between them is attempted, so an int
                // branch with a long branch is rejected.
                if (!objectNode.ResultType.Equals(typeof(bool)))
                {
                    throw new ParseException("The value cannot be converted to a 'bool'.", conditionalQuestionToken);
                }

                if (!ifTrueNode.ResultType.Equals(ifFalseNode.ResultType))
                {
                    throw new ParseException("Type of conditional expression cannot be determined.", conditionalQuestionToken);
                }

                Node conditionalNode = new ConditionalNode(objectNode, ifTrueNode, ifFalseNode);
                return conditionalNode;
            }

            return objectNode;
        }

        /// <summary>
        /// Called after the period has been popped. An identifier followed by '(' is an instance
        /// method call; otherwise it is a public instance property, and failing that a public
        /// instance field. Lookup uses objectNode.ResultType, so only members declared on that
        /// parse-time type are found, not those of the runtime value.
        /// </summary>
        protected virtual Node CreateObjectInvocationExpression(Node objectNode)
        {
            IdentifierToken token = _tokenStream.Expect<IdentifierToken>();
            string identifier = token.Identifier;
            bool isMethodToken = _tokenStream.IsNextToken<OpenRoundBracketToken>();

            if (isMethodToken)
            {
                List<Node> argumentNodes = ParseMethodArguments();
                // The method is chosen by matching these argument types, gathered from the
                // parse-time result types of the argument nodes.
                Type[] argumentTypes = GetArgumentTypes(argumentNodes);

                // method invocation
                MethodInfo methodInfo = objectNode.ResultType.GetMethod(identifier, BindingFlags.Instance | BindingFlags.Public, null, argumentTypes, null);

                if (methodInfo == null)
                {
                    throw new ParseException(String.Format("'{0}' does not contain a matching definition for method '{1}'.", objectNode.ResultType.FullName, identifier), token);
                }

                return new MethodNode(objectNode, methodInfo, argumentNodes.ToArray());
            }
            else
            {
                PropertyInfo[] propertyInfos = objectNode.ResultType.GetProperties(BindingFlags.Instance | BindingFlags.Public);

                // Properties are matched by exact, case-sensitive name and take priority over a
                // field of the same name; the first match in reflection's order wins.
                foreach (PropertyInfo propertyInfo in propertyInfos)
                {
                    if (propertyInfo.Name == identifier)
                        return new PropertyGetNode(objectNode, propertyInfo);
                }


                FieldInfo fieldInfo = objectNode.ResultType.GetField(identifier, BindingFlags.Instance | BindingFlags.Public);

                if (fieldInfo != null)
                {
                    return new FieldGetNode(objectNode, fieldInfo);
                }

                throw new ParseException(String.Format("'{0}' does not contain a definition for property '{1}'.", objectNode.ResultType.FullName, identifier), token);
            }
        }

        /// <summary>
        /// Requires '.' and a member name after the type, and the member must be public static; a
        /// property is chosen over a field when both share the name.
        /// </summary>
        protected virtual Node CreateStaticInvocationExpression(Type type)
        {
            _tokenStream.Expect<PeriodToken>();
            IdentifierToken identifierToken = _tokenStream.Expect<IdentifierToken>();
            string identifier = identifierToken.Identifier;
            bool isMethodToken = _tokenStream.IsNextToken<OpenRoundBracketToken>();

            if (isMethodToken)
            {
                List<Node> argumentNodes = ParseMethodArguments();
                Type[] argumentTypes = GetArgumentTypes(argumentNodes);

                // method invocation
                MethodInfo methodInfo = type.GetMethod(identifier, BindingFlags.Static | BindingFlags.Public, null, argumentTypes, null);

                if (methodInfo == null)
                {
                    throw new ParseException(String.Format("'{0}' does not contain a definition for '{1}'.", type.FullName, identifier), identifierToken);
                }

                return new StaticMethodNode(methodInfo, argumentNodes.ToArray());
            }
            else
            {
                PropertyInfo propertyInfo = type.GetProperty(identifier, BindingFlags.Static | BindingFlags.Public);
                FieldInfo fieldInfo = type.GetField(identifier, BindingFlags.Static | BindingFlags.Public);

                if (propertyInfo != null)
                {
                    return new StaticPropertyGetNode(propertyInfo);
                }
                else if (fieldInfo != null)
                {
                    return new StaticFieldGetNode(fieldInfo);
                }

                throw new ParseException(String.Format("'{0}' does not contain a definition for '{1}'.", type.FullName, identifier), identifierToken);
            }
        }

        /// <summary>
        /// Expect checks and consumes the literal token; the literal is then offered to
        /// CreateObjectExpression, so a member access or operator may follow it directly.
        /// </summary>
        protected virtual Node CreateLiteralExpression(int precedence)
        {
            LiteralToken literalToken = _tokenStream.Expect<LiteralToken>();
            LiteralNode literalNode = new LiteralNode(literalToken.Value);
            return CreateObjectExpression(literalNode, precedence);
        }

        /// <summary>
        /// The operand is parsed at the unary operator's precedence, so tighter constructs such as
        /// member access stay inside: '!x.y' becomes !(x.y), while a looser binary operator after
        /// the operand is left for the caller's loop.
        /// </summary>
        protected virtual Node CreateUnaryExpression(int precedence)
        {
            UnaryOperatorToken unaryOperatorToken = _tokenStream.ExpectAbstract<UnaryOperatorToken>("unary operator");
            Operators.CreateUnaryNode unaryOperatorCreator = Operators.CreateUnaryMap[unaryOperatorToken.Description];
            Node rhsNode = CreateExpressionNode(unaryOperatorToken.Precedence);
            Node unaryNode = unaryOperatorCreator(rhsNode);
            return unaryNode;
        }

        /// <summary>
        /// Grows a dotted name one segment at a time until the type resolver recognises it. For
        /// 'A.B.C' where 'A' and 'A.B' are namespaces, 'A' fails to resolve but is a namespace, so
        /// '.' and 'B' are consumed to give 'A.B', then likewise 'A.B.C', which resolves and is
        /// returned. A segment that is neither a type nor a namespace ends parsing with an error.
        /// </summary>
        protected virtual Type ParseType()
        {
            IdentifierToken identifierToken = _tokenStream.Expect<IdentifierToken>();
            string identifier = identifierToken.Identifier;

            while (true)
            {
                Type type = _typeResolver.Resolve(identifier);

                if (type != null)
                {
                    return type;
                }
                else if (!_typeResolver.IsNamespace(identifier))
                {
                    // The error span runs from the first identifier to the start of the next
                    // token, or to the end of the input when no token follows.
                    throw new ParseException(String.Format("No such namespace '{0}'.", identifier), identifierToken.StartPosition, _tokenStream.IsEndOfStream() ? _tokenStream.LastPosition : _tokenStream.Peek().StartPosition);
                }

                // Only a period and another identifier may continue a namespace path; anything
                // else fails in Expect.
                _tokenStream.Expect<PeriodToken>();
                identifier = identifier + "." + _tokenStream.Expect<IdentifierToken>().Identifier;
            }
        }

        /// <summary>
        /// Consumes '(' arguments ')' and returns the argument nodes in order, with '()' giving an
        /// empty list. Arguments after the first must be preceded by a comma, so a trailing comma
        /// as in 'f(a,)' fails when ')' is read as an expression term.
        /// </summary>
        protected virtual List<Node> ParseMethodArguments()
        {
            List<Node> argumentNodes = new List<Node>();
            bool firstArgument = true;

            _tokenStream.Expect<OpenRoundBracketToken>();

            while (true)
            {
                // check for close of method arguments
                if (_tokenStream.IsNextToken<CloseRoundBracketToken>())
                {
                    // The close bracket is only peeked here and is consumed after the loop.
                    break;
                }

                if (!firstArgument)
                {
                    // check for comma between arguments
                    _tokenStream.Expect<CommaToken>();
                }

                // next token should now be the root of an argument expression
                Node expressionNode = CreateExpressionNode(_startPrecedence);
                argumentNodes.Add(expressionNode);
                firstArgument = false;
            }

            _tokenStream.Expect<CloseRoundBracketToken>();

            return argumentNodes;
        }

        /// <summary>
        /// Parse-time types in argument order. A null literal argument contributes object.
        /// </summary>
        protected Type[] GetArgumentTypes(List<Node> argumentNodes)
        {
            Type[] argumentTypes = new Type[argumentNodes.Count];

            for (int i = 0; i < argumentNodes.Count; i++)
            {
                argumentTypes[i] = argumentNodes[i].ResultType ?? typeof(object);
            }

            return argumentTypes;
        }

        /// <summary>
        /// Maps operator text to node factories. The maps are filled once in the static constructor
        /// and only read afterwards; looking up a description with no entry throws
        /// KeyNotFoundException.
        /// </summary>
        private static class Operators
        {
            internal static Dictionary<string, CreateBinaryNode> CreateBinaryMap;
            internal static Dictionary<string, CreateUnaryNode> CreateUnaryMap;

            internal delegate Node CreateBinaryNode(Node lhs, Node rhs);
            internal delegate Node CreateUnaryNode(Node rhs);

            static Operators()
            {
                CreateBinaryMap = new Dictionary<string, CreateBinaryNode>()
                {
                    { "==", delegate(Node lhs, Node rhs) { return new SeldeTec.Evaluator.Parsing.Nodes.Operators.Equality.EqualityNode(lhs, rhs); } },
                    { "!=", delegate(Node lhs, Node rhs) { return new SeldeTec.Evaluator.Parsing.Nodes.Operators.Equality.InequalityNode(lhs, rhs); } },
                    { "&&", delegate(Node lhs, Node rhs) { return new SeldeTec.Evaluator.Parsing.Nodes.Operators.Logical.LogicalAndNode(lhs, rhs); } },
                    { "||", delegate(Node lhs, Node rhs) { return new SeldeTec.Evaluator.Parsing.Nodes.Operators.Logical.LogicalOrNode(lhs, rhs); } }
                };

                CreateUnaryMap = new Dictionary<string, CreateUnaryNode>()
                {
                    { "!", delegate(Node rhs) { return new SeldeTec.Evaluator.Parsing.Nodes.Operators.Unary.NotNode(rhs); } }
                };
            }
        }
    }
}
