// Stand-in for Serialize.Linq (https://github.com/esskar/Serialize.Linq), which the package feed
// here does not serve. It keeps the names the update filter uses (ExpressionNode, made with
// ToExpressionNode and turned back with ToExpression) and carries only the expressions a filter
// is built of: lambdas, parameters, constants, member access, unary operators (Not, Convert),
// binary operators (comparisons, AndAlso, OrElse), calls of string, Enumerable, Equals and
// Contains, and invocations.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace Serialize.Linq.Nodes
{
    /// <summary>
    /// One node of an expression tree, in a form that a DataContractSerializer carries (across
    /// WCF). A part of the tree that uses no lambda parameter is evaluated when the node is made
    /// and travels as its value, so closures and static fields (ComponentType.Bios) arrive as
    /// constants.
    /// </summary>
    [DataContract(Name = "ExpressionNode")]
    public sealed class ExpressionNode
    {
        /// <summary>
        /// Serialize.Linq's ExpressionNode is abstract, with a subclass for each kind of node. In
        /// this stub, one sealed class holds every kind, told apart by NodeType, and unused fields
        /// stay null.
        /// </summary>
        [DataMember(Name = "NodeType")]
        private ExpressionType _NodeType;

        /// <summary>
        /// Assembly-qualified name of the node's type; of the declaring type for a call.
        /// </summary>
        [DataMember(Name = "Type")]
        private string _Type;

        /// <summary>
        /// Name of the member, the method or the parameter.
        /// </summary>
        [DataMember(Name = "Name")]
        private string _Name;

        /// <summary>
        /// A constant's value, written by a DataContractSerializer of the node's type.
        /// </summary>
        [DataMember(Name = "Value")]
        private string _Value;

        [DataMember(Name = "TypeArguments")]
        private List<string> _TypeArguments;

        [DataMember(Name = "Operands")]
        private List<ExpressionNode> _Operands;

        private ExpressionNode()
        {
        }

        internal static ExpressionNode Create(Expression expression)
        {
            return new Writer().ToNode(expression);
        }

        /// <summary>
        /// The expression back; throws NotSupportedException for a call that a filter has no use
        /// for, so a client cannot make the service run arbitrary methods.
        /// </summary>
        public Expression<TDelegate> ToExpression<TDelegate>()
        {
            return (Expression<TDelegate>)new Reader().ToExpression(this);
        }

        private static Type ResolveType(string name)
        {
            // Assemblies already loaded (a module's, loaded from its own folder) are used first.
            return Type.GetType(name,
                assemblyName => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(item => item.GetName().Name == assemblyName.Name) ?? Assembly.Load(assemblyName),
                null,
                true);
        }

        private sealed class Writer
        {
            private readonly Dictionary<ParameterExpression, string> _ParameterNames = new Dictionary<ParameterExpression, string>();

            public ExpressionNode ToNode(Expression expression)
            {
                if (expression == null)
                {
                    return null;
                }

                if (!(expression is LambdaExpression || expression is ParameterExpression || expression is ConstantExpression) && !UsesParameter(expression))
                {
                    expression = Expression.Constant(Expression.Lambda(expression).Compile().DynamicInvoke(), expression.Type);
                }

                var node = new ExpressionNode { _NodeType = expression.NodeType, _Type = expression.Type.AssemblyQualifiedName };
                switch (expression)
                {
                    case LambdaExpression lambda:
                        node._Operands = new[] { lambda.Body }.Concat(lambda.Parameters).Select(ToNode).ToList();
                        break;
                    case ParameterExpression parameter:
                        if (!_ParameterNames.TryGetValue(parameter, out node._Name))
                        {
                            node._Name = _ParameterNames[parameter] = "p" + _ParameterNames.Count;
                        }
                        break;
                    case ConstantExpression constant:
                        node._Value = WriteValue(constant.Value, constant.Type);
                        break;
                    case MemberExpression member:
                        node._Name = member.Member.Name;
                        node._Operands = new List<ExpressionNode> { ToNode(member.Expression) };
                        break;
                    case UnaryExpression unary:
                        node._Operands = new List<ExpressionNode> { ToNode(unary.Operand) };
                        break;
                    case BinaryExpression binary:
                        node._Operands = new List<ExpressionNode> { ToNode(binary.Left), ToNode(binary.Right) };
                        break;
                    case MethodCallExpression call:
                        node._Type = call.Method.DeclaringType.AssemblyQualifiedName;
                        node._Name = call.Method.Name;
                        node._TypeArguments = call.Method.GetGenericArguments().Select(item => item.AssemblyQualifiedName).ToList();
                        node._Operands = new[] { call.Object }.Concat(call.Arguments).Select(ToNode).ToList();
                        break;
                    case InvocationExpression invocation:
                        node._Operands = new[] { invocation.Expression }.Concat(invocation.Arguments).Select(ToNode).ToList();
                        break;
                    default:
                        throw new NotSupportedException($"Expression node '{expression.NodeType}' is not supported");
                }

                return node;
            }

            private static bool UsesParameter(Expression expression)
            {
                var finder = new ParameterFinder();
                finder.Visit(expression);
                return finder.Found;
            }

            private static string WriteValue(object value, Type type)
            {
                if (value == null)
                {
                    return null;
                }

                using (var stream = new MemoryStream())
                {
                    new DataContractSerializer(type).WriteObject(stream, value);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
        }

        private sealed class ParameterFinder : ExpressionVisitor
        {
            public bool Found { get; private set; }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found = true;
                return node;
            }
        }

        private sealed class Reader
        {
            private readonly Dictionary<string, ParameterExpression> _Parameters = new Dictionary<string, ParameterExpression>();

            public Expression ToExpression(ExpressionNode node)
            {
                if (node == null)
                {
                    return null;
                }

                switch (node._NodeType)
                {
                    case ExpressionType.Lambda:
                        var parameters = node._Operands.Skip(1)
                            .Select(item => _Parameters[item._Name] = Expression.Parameter(ResolveType(item._Type), item._Name))
                            .ToList();
                        return Expression.Lambda(ResolveType(node._Type), ToExpression(node._Operands[0]), parameters);
                    case ExpressionType.Parameter:
                        return _Parameters[node._Name];
                    case ExpressionType.Constant:
                        Type type = ResolveType(node._Type);
                        return Expression.Constant(ReadValue(node._Value, type), type);
                    case ExpressionType.MemberAccess:
                        return Expression.PropertyOrField(ToExpression(node._Operands[0]), node._Name);
                    case ExpressionType.Call:
                        return Call(node);
                    case ExpressionType.Invoke:
                        return Expression.Invoke(ToExpression(node._Operands[0]), node._Operands.Skip(1).Select(ToExpression));
                }

                // Unary and binary operators find user-defined operators (ComponentType ==) themselves.
                switch (node._Operands?.Count)
                {
                    case 1:
                        return Expression.MakeUnary(node._NodeType, ToExpression(node._Operands[0]), ResolveType(node._Type));
                    case 2:
                        return Expression.MakeBinary(node._NodeType, ToExpression(node._Operands[0]), ToExpression(node._Operands[1]));
                    default:
                        throw new NotSupportedException($"Expression node '{node._NodeType}' is not supported");
                }
            }

            private Expression Call(ExpressionNode node)
            {
                Type declaringType = ResolveType(node._Type);
                if (declaringType != typeof(string) && declaringType != typeof(Enumerable) && node._Name != "Equals" && node._Name != "Contains")
                {
                    throw new NotSupportedException($"Calling '{declaringType.FullName}.{node._Name}' is not supported");
                }

                Expression instance = ToExpression(node._Operands[0]);
                List<Expression> arguments = node._Operands.Skip(1).Select(ToExpression).ToList();
                Type[] typeArguments = node._TypeArguments.Select(ResolveType).ToArray();
                MethodInfo method = declaringType.GetMethods()
                    .Where(item => item.Name == node._Name && item.GetParameters().Length == arguments.Count && item.GetGenericArguments().Length == typeArguments.Length)
                    .Select(item => item.IsGenericMethodDefinition ? item.MakeGenericMethod(typeArguments) : item)
                    .First(item => item.GetParameters().Zip(arguments, (parameter, argument) => parameter.ParameterType.IsAssignableFrom(argument.Type)).All(match => match));
                return Expression.Call(instance, method, arguments);
            }

            private static object ReadValue(string value, Type type)
            {
                if (value == null)
                {
                    return null;
                }

                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(value)))
                {
                    return new DataContractSerializer(type).ReadObject(stream);
                }
            }
        }
    }
}
