using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using IxdaLia.Pure.Utils;

namespace IxdaLia.Atom.Extensions
{
    /// <summary>
    /// Builds objects through DynamicMethod IL that calls a constructor directly; a new method is
    /// emitted on every call and nothing is cached.
    /// </summary>
    public static class ObjectCreateExtensions
    {
        /// <summary>
        /// T must be exactly type. Value types go through Activator, so they need no parameterless
        /// constructor. Reference types must have a public parameterless constructor.
        /// </summary>
        public static T CreateWithEmit<T>(this Type type)
        {
            AppUtils.AssertNotNull(type, nameof(type));
            AppUtils.Assert(typeof(T) == type, $"{type.FullName}应该和{typeof(T).FullName}一致");

            if (type.IsValueType)
                return (T)Activator.CreateInstance(type)!;
            DynamicMethod dm = new DynamicMethod(
                "Create_" + type.Name,  //方法命名
                typeof(T),           // 返回类型
                Type.EmptyTypes,    //无参

                type.Module,
                true          // skipVisibility（true = 绕过访问检查）
            );

            ILGenerator ilg = dm.GetILGenerator();

            var ctor = type.GetConstructor(Type.EmptyTypes);
            AppUtils.AssertArgumentNotNull(ctor, $"{type.FullName}必须有无参构造函数");
            ilg.Emit(OpCodes.Newobj, ctor);                 // new TargetClass()
            ilg.Emit(OpCodes.Ret);                        // return

            var creator = (Func<T>)dm.CreateDelegate(typeof(Func<T>));

            return creator();
        }

        /// <summary>
        /// Constructor choice: a match on the argument runtime types (exact, or by primitive widening
        /// such as int for long) is tried first, then the first constructor with the same count whose
        /// parameters accept each argument. Null arguments are matched as object in the first lookup.
        /// </summary>
        public static T CreateWithEmit<T>(this Type type, params object[] args)
        {
            AppUtils.AssertNotNull(type, nameof(type));
            AppUtils.AssertNotNull(args, nameof(args));
            AppUtils.Assert(typeof(T) == type, $"{type.FullName}应该和{typeof(T).FullName}一致");


            // 获取参数类型数组（允许 null 占位）
            Type[] argTypes = args.Select(a => a?.GetType() ?? typeof(object)).ToArray();

            // 1. 尝试精确匹配构造函数
            var ctor = type.GetConstructor(argTypes);

            // 2. 如果没找到，模糊匹配兼容构造函数
            if (ctor == null)
            {
                ctor = type.GetConstructors()
                    .FirstOrDefault(c =>
                    {
                        var ps = c.GetParameters();
                        // A null argument fits any parameter here; null to a non-nullable value type fails below.
                        return ps.Length == argTypes.Length &&
                               ps.Zip(args, (p, a) => a == null || p.ParameterType.IsAssignableFrom(a.GetType())).All(b => b);
                    });

                if (ctor == null)
                    throw new MissingMethodException("No compatible constructor found");
            }

            // ✅ 编译一个动态构造器的 delegate（inline 参数展开方式）
            DynamicMethod dm = new DynamicMethod(
                $"Create_{type.Name}_Advanced",
                typeof(T),
                new[] { typeof(object[]) },
                type.Module,
                true
            );

            ILGenerator il = dm.GetILGenerator();
            var parameters = ctor.GetParameters();

            // 声明局部变量
            var locals = new LocalBuilder[parameters.Length];
            // Each argument is unpacked into a typed local first, and all are pushed only after
            // every element is converted.
            for (int i = 0; i < parameters.Length; i++)
            {
                locals[i] = il.DeclareLocal(parameters[i].ParameterType);
            }

            for (int i = 0; i < parameters.Length; i++)
            {
                il.Emit(OpCodes.Ldarg_0);               // load array
                il.Emit(OpCodes.Ldc_I4, i);             // index
                il.Emit(OpCodes.Ldelem_Ref);            // array[i]

                // 处理可能的 null 值或类型转换
                var labelNotNull = il.DefineLabel();
                // Dup keeps a copy for the branch test, since Brtrue consumes the value it checks.
                il.Emit(OpCodes.Dup); // 复制引用用于检查是否 null
                il.Emit(OpCodes.Brtrue_S, labelNotNull); // 如果非 null 跳转

                // 如果是 null 引用，根据类型处理
                if (parameters[i].ParameterType.IsValueType)
                {
                    // 如果是值类型，检查是否可为空类型或默认处理
                    if (args[i] == null && Nullable.GetUnderlyingType(parameters[i].ParameterType) == null)
                    {
                        throw new InvalidOperationException($"Cannot pass null to non-nullable value type {parameters[i].ParameterType.Name}");
                    }
                    // 对于可为空值类型，直接传 null
                }

                // 清理栈上的 null 引用
                il.Emit(OpCodes.Pop);
                il.Emit(OpCodes.Ldnull);
                if (parameters[i].ParameterType.IsValueType)
                {
                    // Unbox_Any on null gives a default Nullable value for nullable types.
                    il.Emit(OpCodes.Unbox_Any, parameters[i].ParameterType);
                }
                il.Emit(OpCodes.Stloc, locals[i]);
                var labelEnd = il.DefineLabel();
                il.Emit(OpCodes.Br_S, labelEnd);

                // 非 null 情况的类型转换
                il.MarkLabel(labelNotNull);
                if (parameters[i].ParameterType.IsValueType)
                {
                    // A value matched by primitive widening (int for long) is changed to the parameter
                    // type before it is unboxed.
                    if (parameters[i].ParameterType.IsPrimitive && args[i] != null && args[i].GetType() != parameters[i].ParameterType)
                    {
                        il.Emit(OpCodes.Ldtoken, parameters[i].ParameterType);
                        il.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle))!);
                        il.Emit(OpCodes.Call, typeof(Convert).GetMethod(nameof(Convert.ChangeType), new[] { typeof(object), typeof(Type) })!);
                    }
                    il.Emit(OpCodes.Unbox_Any, parameters[i].ParameterType);
                }
                else
                {
                    // Castclass throws InvalidCastException at call time if an element does not
                    // fit the parameter type.
                    il.Emit(OpCodes.Castclass, parameters[i].ParameterType);
                }

                il.Emit(OpCodes.Stloc, locals[i]);

                il.MarkLabel(labelEnd);
            }

            // ✅ 加载每个参数到栈
            for (int i = 0; i < parameters.Length; i++)
            {
                il.Emit(OpCodes.Ldloc, locals[i]);
            }

            il.Emit(OpCodes.Newobj, ctor);
            il.Emit(OpCodes.Ret);

            var creator = (Func<object[], T>)dm.CreateDelegate(typeof(Func<object[], T>));
            return creator(args);
        }

    }
}
