using System;
using System.Linq.Expressions;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Combines two lambdas of one signature into one, the second rebound to the first's
    /// parameters.
    /// </summary>
    public static class ExpressionOperator
    {
        public static Expression<T> And<T>(Expression<T> left, Expression<T> right)
        {
            return Combine(left, right, Expression.AndAlso);
        }

        public static Expression<T> Or<T>(Expression<T> left, Expression<T> right)
        {
            return Combine(left, right, Expression.OrElse);
        }

        private static Expression<T> Combine<T>(Expression<T> left, Expression<T> right, Func<Expression, Expression, BinaryExpression> merge)
        {
            Expression rightBody = new ParameterRebinder(right.Parameters, left.Parameters).Visit(right.Body);
            return Expression.Lambda<T>(merge(left.Body, rightBody), left.Parameters);
        }

        private sealed class ParameterRebinder : ExpressionVisitor
        {
            private readonly System.Collections.ObjectModel.ReadOnlyCollection<ParameterExpression> _From;
            private readonly System.Collections.ObjectModel.ReadOnlyCollection<ParameterExpression> _To;

            public ParameterRebinder(System.Collections.ObjectModel.ReadOnlyCollection<ParameterExpression> from, System.Collections.ObjectModel.ReadOnlyCollection<ParameterExpression> to)
            {
                _From = from;
                _To = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                int index = _From.IndexOf(node);
                return index >= 0 ? _To[index] : base.VisitParameter(node);
            }
        }
    }
}
