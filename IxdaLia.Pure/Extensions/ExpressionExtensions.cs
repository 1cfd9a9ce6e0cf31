/*
 * Builds System.Linq.Expressions trees from short calls: member access by name or by MemberInfo,
 * logical and comparison nodes, string-style instance calls, and lambdas. ToOperation maps an
 * Operator value to one of the comparison or method-call builders. Each builder checks its
 * operands with AssertNotNull before passing them to the Expression factory. A typical chain is
 * ToPropertyOrField on a parameter, then ToOperation against a value, then ToAnd or ToOr to join
 * conditions, and finally ToLambda with the same parameter.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using IxdaLia.Pure.Utils;

namespace IxdaLia.Pure.Extensions
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// 将当前表达式转换为执行对象的属性或字段的表达式。
        /// </summary>
        /// <param name="objExp">对象表达式</param>
        /// <param name="propOrFieldName">属性或字段名称</param>
        /// <returns>用于获取对象指定属性或字段的表达式</returns>
        public static MemberExpression ToPropertyOrField(this Expression objExp, string propOrFieldName)
        {
            objExp.AssertNotNull(nameof(objExp));
            propOrFieldName.AssertNotNull(nameof(propOrFieldName));

            // A name without dots becomes a single member access. With dots, each segment is
            // resolved on the type returned by the previous one, so "Address.City" on p gives
            // p.Address.City. Every segment must name a property or field of that type, or
            // Expression.PropertyOrField throws.
            if (!propOrFieldName.Any(t => t == '.')) return Expression.PropertyOrField(objExp, propOrFieldName);

            var parts = propOrFieldName.Split('.');
            MemberExpression exp = null;
            for (var i = 0; i < parts.Length; i++)
            {
                if (i == 0)
                {
                    exp = Expression.PropertyOrField(objExp, parts[0]);
                    continue;
                }

                // The recursive call gets a single segment, so it takes the dot-free path above.
                exp = exp.ToPropertyOrField(parts[i]);
            }

            return exp;
        }

        /// <summary>
        /// 将当前表达式转换为执行对象的属性或字段的表达式。
        /// </summary>
        /// <param name="objExp">对象表达式</param>
        /// <returns>用于获取对象指定属性或字段的表达式</returns>
        /// <param name="member">属性或字段信息</param>
        public static MemberExpression ToPropertyOrField(this Expression objExp, MemberInfo member) =>
            Expression.MakeMemberAccess(objExp.AssertNotNull(nameof(objExp)), member.AssertNotNull(nameof(member)));

        /// <summary>
        /// AndAlso and OrElse short-circuit, and both operands must be bool-typed expressions.
        /// </summary>
        public static BinaryExpression ToAnd(this Expression left, Expression right) => Expression.AndAlso(
            left.AssertNotNull(nameof(left)),
            right.AssertNotNull(nameof(right)));

        public static BinaryExpression ToOr(this Expression left, Expression right) => Expression.OrElse(
            left.AssertNotNull(nameof(left)),
            right.AssertNotNull(nameof(right)));

        /// <summary>
        /// The comparison builders need left and right types for which the operator is defined.
        /// Expression.Equal on an int and a long expression throws rather than converting.
        /// </summary>
        public static BinaryExpression ToEqual(this Expression left, Expression right) => Expression.Equal(
            left.AssertNotNull(nameof(left)),
            right.AssertNotNull(nameof(right)));

        public static BinaryExpression ToNotEqual(this Expression left, Expression right) => Expression.NotEqual(
            left.AssertNotNull(nameof(left)),
            right.AssertNotNull(nameof(right)));

        public static BinaryExpression ToGreater(this Expression left, Expression right) => Expression.GreaterThan(
            left.AssertNotNull(nameof(left)),
            right.AssertNotNull(nameof(right)));

        public static BinaryExpression ToGreaterEqual(this Expression left, Expression right) =>
            Expression.GreaterThanOrEqual(
                left.AssertNotNull(nameof(left)),
                right.AssertNotNull(nameof(right)));

        public static BinaryExpression ToLess(this Expression left, Expression right) => Expression.LessThan(
            left.AssertNotNull(nameof(left)),
            right.AssertNotNull(nameof(right)));

        public static BinaryExpression ToLessEqual(this Expression left, Expression right) => Expression.LessThanOrEqual(
            left.AssertNotNull(nameof(left)),
            right.AssertNotNull(nameof(right)));

        public static MethodCallExpression ToStartsWith(this Expression left, object value)
        {
            // The value becomes a string-typed constant, so it must be a string or null. The call
            // resolves to a StartsWith(string) method on the type of left.
            return left.ToUnstaticMethod(
                "StartsWith",
                Expression.Constant(value, typeof(string)));
        }

        public static MethodCallExpression ToEndsWith(this Expression left, object value)
        {
            return left.ToUnstaticMethod(
                "EndsWith",
                Expression.Constant(value, typeof(string)));
        }

        public static MethodCallExpression ToContains(this Expression left, object value)
        {
            return left.ToUnstaticMethod(
                "Contains",
                Expression.Constant(value, typeof(string)));
        }

        public static Expression ToOperation(this Expression left, Operator @operator, object value)
        {
            // Expression.Constant takes its type from the runtime type of value, so for the
            // comparison cases it must match left.Type; a long value against an int member fails.
            // A null value gives an object-typed constant.
            var right = Expression.Constant(value);
            // The string operators build their own string-typed constant from value. Any Operator
            // outside the listed cases throws ArgumentOutOfRangeException.
            return @operator switch
            {
                Operator.Equal => left.ToEqual(right),
                Operator.NotEqual => left.ToNotEqual(right),
                Operator.Greater => left.ToGreater(right),
                Operator.GreaterEqual => left.ToGreaterEqual(right),
                Operator.Less => left.ToLess(right),
                Operator.LessEqual => left.ToLessEqual(right),
                Operator.Starts => left.ToStartsWith(value),
                Operator.Ends => left.ToEndsWith(value),
                Operator.Contains => left.ToContains(value),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public static BinaryExpression ToOperation(this Expression left, Operator @operator, Expression value)
        {
            // Only comparison operators are accepted here. Starts, Ends and Contains fall to the
            // default branch and throw.
            return @operator switch
            {
                Operator.Equal => left.ToEqual(value),
                Operator.NotEqual => left.ToNotEqual(value),
                Operator.Greater => left.ToGreater(value),
                Operator.GreaterEqual => left.ToGreaterEqual(value),
                Operator.Less => left.ToLess(value),
                Operator.LessEqual => left.ToLessEqual(value),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public static MethodCallExpression ToUnstaticMethod(this Expression instance, string methodName,
                                                            params Expression[] paramExps)
        {
            instance.AssertNotNull(nameof(instance));
            methodName.AssertNotNull(nameof(methodName));
            // The method is looked up by the static types of the argument expressions.
            // AssertNotNull fails when instance.Type has no public method with that name taking
            // those types.
            var method = instance.Type.GetMethod(methodName, paramExps?.Select(exp => exp.Type).ToArray())
                                 .AssertNotNull(nameof(MethodInfo));
            return Expression.Call(instance, method, paramExps);
        }

        /// <summary>
        /// The parameters must be the same ParameterExpression objects used inside body, and
        /// TDelegate must fit the body type and parameter count, or Expression.Lambda throws.
        /// </summary>
        public static Expression<TDelegate> ToLambda<TDelegate>(this Expression body, params ParameterExpression[] parameters)
            => Expression.Lambda<TDelegate>(body.AssertNotNull(nameof(body)), parameters);
    }
}
