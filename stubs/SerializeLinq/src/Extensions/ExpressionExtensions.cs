// Stand-in for Serialize.Linq (https://github.com/esskar/Serialize.Linq), which the package feed
// here does not serve: only ToExpressionNode, the one extension the update client calls.
using System.Linq.Expressions;
using Serialize.Linq.Nodes;

namespace Serialize.Linq.Extensions
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// The expression as a node tree that a DataContractSerializer can carry; see ExpressionNode.
        /// </summary>
        public static ExpressionNode ToExpressionNode(this Expression expression)
        {
            return ExpressionNode.Create(expression);
        }
    }
}
