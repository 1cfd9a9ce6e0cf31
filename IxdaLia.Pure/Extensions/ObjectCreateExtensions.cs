using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using IxdaLia.Pure.Utils;

namespace IxdaLia.Pure.Extensions
{
    public static class ObjectCreateExtensions
    {
        /// <summary>
        /// T must be exactly the given type. A new delegate is built and compiled on every call.
        /// </summary>
        public static T CreateWithExpression<T>(this Type type)
        {
            type.AssertNotNull();
            AppUtils.Assert(typeof(T) == type, $"{type.FullName}应该和{typeof(T).FullName}一致");

            var newExpression = Expression.New(type);
            // 避免值类型装箱
            var body = type.IsValueType ? Expression.Convert(newExpression, typeof(T)) : (Expression)newExpression;
            var exp = Expression.Lambda<Func<T>>(body);
            return exp.Compile()();
        }


        /// <summary>
        /// 通过表达式树实例化类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type"></param>
        /// <param name="args">构造函数参数</param>
        /// <returns></returns>
        public static T CreateWithExpression<T>(this Type type, params object[] args)
        {
            type.AssertNotNull();
            args.AssertNotNull();
            AppUtils.Assert(typeof(T) == type, $"{type.FullName}应该和{typeof(T).FullName}一致");

            // A null argument is typed as object. An exact GetConstructor lookup then only
            // succeeds if that position takes object; otherwise the loose search below, where a
            // null argument fits any parameter, is used.
            var argTypes = args.Select(a => a?.GetType()??typeof(object)).ToArray();


            var key = type.FullName + "_" + string.Join("_", argTypes.Select(t => t?.Name));


            // The binder's match (exact, or by primitive widening such as int for long) is tried
            // first. The assignability search runs only when that fails and throws
            // MissingMethodException if nothing fits.
            var ctor = type.GetConstructor(argTypes) ??
                       DynamicInvokeGetConstructor<T>(type, args.Select(a => a?.GetType()).ToArray()!);

            // 参数 (object[] args)
            var argsParameter = Expression.Parameter(typeof(object[]), "args");
            // Each argument is converted to the chosen constructor's parameter type; parameters
            // beyond the arguments take their default values.
            var parameters = ctor.GetParameters();
            var argsExpressions = new Expression[parameters.Length];

            for (var i = 0; i < parameters.Length; i++)
            {
                var paramType = parameters[i].ParameterType;
                if (i >= argTypes.Length) // 缺省参数
                {
                    var defaultValue = parameters[i].DefaultValue;
                    argsExpressions[i] = defaultValue is null ? Expression.Default(paramType) : Expression.Convert(Expression.Constant(defaultValue), paramType);
                    continue;
                }

                var indexConstant = Expression.Constant(i);
                var paramExpression = Expression.ArrayIndex(argsParameter, indexConstant);

                // A null in a value-type slot becomes default(T) instead of failing on unboxing; a
                // value is unboxed as its own type first, so a widening match (int for long) converts.
                if (paramType.IsValueType)// 值类型
                {
                    // val != null ? (int)val : default(int)
                    var conditionExp = Expression.Condition( // 条件运算，当三个参数 ...
                        Expression.Equal(paramExpression, Expression.Constant(null)), // object值是否为null ? 
                        Expression.Default(paramType), // 是 -> default(int)
                        Expression.Convert(Expression.Convert(paramExpression, argTypes[i]), paramType) // 否 -> (long)(int)val
                    );
                    argsExpressions[i] = conditionExp;
                }
                else
                {
                    argsExpressions[i] = Expression.Convert(paramExpression, paramType);
                }
            }

            var newExpression = Expression.New(ctor, argsExpressions); // 构建new 表达式树, 有参的构造函数
            // The args array passed to the compiled delegate is the same one whose element types
            // chose the constructor, so every cast lines up by index.
            var lambda = Expression.Lambda<Func<object[], T>>(Expression.Convert(newExpression, typeof(T)), argsParameter); // 数组实例
            return lambda.Compile()(args);
        }

        /// <summary>
        /// 通过反射直接创建对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type"></param>
        /// <returns></returns>
        public static T CreateWithReflect<T>(this Type type)
        {
            type.AssertNotNull();
            AppUtils.Assert(typeof(T) == type, $"{type.FullName}应该和{typeof(T).FullName}一致");
            return (T)Activator.CreateInstance(type);
        }

        /// <summary>
        /// 通过反射直接创建对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static T CreateWithReflect<T>(this Type type, params object[] args)
        {
            type.AssertNotNull();
            args.AssertNotNull();
            AppUtils.Assert(typeof(T) == type, $"{type.FullName}应该和{typeof(T).FullName}一致");
            return (T)Activator.CreateInstance(type, args);
        }

        internal static ConstructorInfo DynamicInvokeGetConstructor<T>(Type type, Type[] argTypes)
        {
            // Longest parameter lists are tried first, so among several compatible constructors
            // the one with the most parameters wins.
            var ctors = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length);
            foreach (var ctor in ctors)
            {
                var parameters = ctor.GetParameters();
                if (parameters.Length < argTypes.Length) continue;

                var matched = true;
                for (var j = 0; j < argTypes.Length; j++)
                {
                    // Arguments are matched by position only, each by assignability to the
                    // parameter type; a null argument (null type) fits any parameter.
                    if (argTypes[j] != null && !parameters[j].ParameterType.IsAssignableFrom(argTypes[j])) // 参数不匹配
                    {
                        matched = false;
                        break;
                    }
                }

                // A constructor with more parameters than arguments qualifies only if every extra
                // parameter has a default value.
                if (matched && parameters.Length > argTypes.Length) // 提供的参数少，剩下的是否有默认值
                    for (var j = argTypes.Length; j < parameters.Length; j++)
                        if (!parameters[j].HasDefaultValue)
                        {
                            matched = false;
                            break;
                        }

                if (!matched) continue;


                return ctor;
            }


            throw new MissingMethodException("No compatible constructor found for " + type.Name);
        }
    }
}
