/*
 * Derives names and labels from reflection metadata and answers type-relationship questions. Table
 * and column names come from the type or member name passed through ToPascal, unless a
 * TableAttribute or ColumnAttribute supplies one. Descriptions come from DescriptionAttribute,
 * with the member name as fallback, and the enum helpers reuse GetDescription for each field. Both
 * IsChildOf methods check interfaces and then recurse up BaseType until it is null.
 * IsGenericCollection builds on the generic variant.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using System.Reflection;
using IxdaLia.Pure.Utils;

namespace IxdaLia.Pure.Extensions
{
    public static class MemberInfoExtensions
    {
        public static string GetTableName(this Type modelType)
        {
            var tableName = modelType.Name.ToPascal();
            if (!modelType.IsDefined(typeof(TableAttribute))) return tableName;
            var tableAttribute = modelType.GetCustomAttribute<TableAttribute>();
            return tableAttribute.Name ?? tableName;
        }

        public static string GetColumnName(this MemberInfo memberInfo)
        {
            var columnName = memberInfo.Name.ToPascal();
            if (!memberInfo.IsDefined(typeof(ColumnAttribute))) return columnName;
            var columnAttribute = memberInfo.GetCustomAttribute<ColumnAttribute>();
            // A [Column] applied without a name leaves Name null, so the derived name is used.
            return columnAttribute.Name ?? columnName;
        }

        public static string GetDescription(this MemberInfo info)
        {
            info.AssertNotNull();

            if (info.IsDefined(typeof(DescriptionAttribute)))
            {
                var des = info.GetCustomAttribute<DescriptionAttribute>();
                return des.Description;
            }

            // Without the attribute the raw member name is returned, not passed through ToPascal
            // as the name helpers do.
            return info.Name;
        }

        public static IEnumerable<string> GetEnumDescriptions(this Type enumType)
        {
            // Because the method is an iterator, this check runs only when enumeration starts, not
            // at the call.
            AppUtils.AssertDataValidation(enumType.IsEnum, $"{enumType} should be enum type!");

            foreach (Enum e in enumType.GetEnumValues())
            {
                yield return e.GetEnumDescription();
            }
        }

        public static string GetEnumDescription(this Enum field)
        {
            // The field is looked up by the value's ToString() text. A value that names no single
            // field, such as a combination of flags, makes GetField return null, and that null
            // reaches GetDescription.
            var info = field.GetType().GetField(field.ToString());
            return info.GetDescription();
        }

        public static string GetRealColumn(this PropertyInfo prop, DataTable table)
        {
            var propName = prop.Name;
            // A null table makes IsNotNullAnd false, so only the attribute-based name is used. A
            // table column spelled like the property wins over any ColumnAttribute.
            if (table.IsNotNullAnd(a => a.Columns.Contains(propName)))
            {
                return propName.ToPascal();
            }

            // 查询后实体的属性标记的
            return prop.GetColumnName();
        }

        /// <summary>
        ///     From IAbpType/GenericHelper class
        ///     判断某个类型是否是另一个类型的子类型：如果这两个类型是类，则是继承关系，如果是接口，则是实现关系
        ///     example:
        ///     childType -> typeof(IList&lt;string&gt;) or typeof(List&lt;string&gt;)
        ///     ancestorType -> typeof(IEnumerable&lt;&gt;)
        /// </summary>
        /// <param name="childType"></param>
        /// <param name="ancestorType">开放的泛型</param>
        /// <returns></returns>
        public static bool IsChildOfGenericType(this Type childType, Type ancestorType)
        {
            childType.AssertNotNull();
            ancestorType.AssertNotNull();
            AppUtils.AssertDataValidation(ancestorType.IsGenericTypeDefinition, ancestorType.FullName + "应是开放泛型类型");


            // 1 public class MyClass : IInterface
            if (childType.IsGenericType && childType.GetGenericTypeDefinition() == ancestorType)
            {
                // Matches when the child is the ancestor itself, closed or open, such as
                // IEnumerable<int> or IEnumerable<> against IEnumerable<>.
                return true;
            }

            // 2 public interface IInterface : IGInterface<string>
            // 3 public class MyClass2 : IInterface
            if (ancestorType.IsInterface)
                foreach (var i in childType.GetInterfaces())
                    if (i.IsGenericType && i.GetGenericTypeDefinition() == ancestorType)
                        return true;

            // 如果某个class继承自抽象类型, 调用递归
            // 有可能抽象类型本身又继承了另一个抽象类型， 需要一层一层的往上查，直到到到object类型
            if (childType.BaseType == null) return false;
            // Covers generic base classes. For class Foo : Bar<int> with ancestor Bar<>, Foo fails
            // both checks, and the recursion on Bar<int> matches through its definition.
            return IsChildOfGenericType(childType.BaseType, ancestorType);
        }

        /// <summary>
        ///     判断某个类型是否是另一个类型的子类型：如果这两个类型是类，则是继承关系，如果是接口，则是实现关系
        ///     example:
        ///     childType -> typeof(Object) or typeof(Interface) or typeof(Class) or typeof(AbstractClass)
        ///     ancestorType -> typeof(IEnumerable&lt;&gt;)
        /// </summary>
        /// <param name="childType"></param>
        /// <param name="ancestorType">非泛型类</param>
        /// <returns></returns>
        public static bool IsChildOfUnGenericType(this Type childType, Type ancestorType)
        {
            ancestorType.AssertNotNull();
            childType.AssertNotNull();
            AppUtils.AssertDataValidation(!ancestorType.IsGenericType, ancestorType.FullName + "应是非泛型类型");
            // 如果类型相等
            if (ancestorType == childType)
                return true;
            // 如果ancestorType是Object, 只要child是类， 就符合
            if (ancestorType == typeof(object))
                return childType.IsClass &&
                       childType != typeof(object); // 如果两个都是object， 因为上面判断相等已经返回， 如果进入到这里，表示被返回为相等， 同时也不会有两个object，因为C#只能继承自一个类
            // 如果ancestorType是Value类型
            if (ancestorType == typeof(ValueType))
                return childType.IsValueType && !childType.IsEnum;
            // 继承自枚举
            if (ancestorType == typeof(Enum))
                return childType.IsEnum;

            // 如果ancestorType是一个接口类型, 并且在child中找到(Interface是抽象类型，所以要优先判断)
            if (ancestorType.IsInterface)
                foreach (var anyType in from t in childType.GetInterfaces() where !t.IsGenericType select t)
                    if (anyType == ancestorType)
                        return true;

            // 如果某个class继承自某个抽象类， 调用递归
            // 有可能抽象类型本身又继承了另一个抽象类型， 需要一层一层的往上查，直到到到object类型
            if (childType.BaseType == null) return false;
            // No branch above matched, so the walk continues with the base class. For ancestor
            // object only classes qualify, so int returns false. An interface child has a null
            // BaseType and ends the walk.
            return IsChildOfUnGenericType(childType.BaseType, ancestorType);
        }

        /// <summary>
        ///     判定某个类型是否是泛型集合类型
        ///     example:
        ///     type-> typeof(IList&lt;string&gt;),typeof(IEnumerable&lt;int&gt;)
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsGenericCollection(this Type type)
        {
            if (!type.IsGenericType) return false;
            var openType = type.GetGenericTypeDefinition();
            // The open definition is tested, so List<string> becomes List<>, whose IEnumerable<T>
            // interface has definition IEnumerable<>. Non-generic types such as string or int[]
            // return false at the first check.
            return openType.IsChildOfGenericType(typeof(IEnumerable<>));
        }
    }
}
