/*
 * Converts between database-shaped data and plain model objects by reflection, and emits C# source
 * for such models. The two ToModel iterators create one new T per row of an IDataReader or
 * DataTable and copy each non-DBNull column into its matching property. ToTable goes the other
 * way, building typed columns from a type's properties and one row per model. The class generator
 * turns DataTable columns, or ColumnProperty values given directly, into a TableModel whose
 * ToString renders the class text, then writes that text to ClassName.cs in the target folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Extensions;

namespace IxdaLia.Pure.Utils
{
    public static class ModelHelper
    {
        /// <summary>
        ///     数据匹配成由SELECT命令返回的结果集
        /// </summary>
        /// <typeparam name="T">
        ///     泛型约束: <see cref="ICloneable" />
        /// </typeparam>
        /// <param name="dataReader">
        ///     <see cref="IDataReader" />
        /// </param>
        /// <param name="cancellationToken">
        ///     所要取消的标识
        /// </param>
        /// <returns>
        ///     <see cref="IEnumerable{T}" />
        /// </returns>
        /// <remarks>
        ///     数据表的字段应与模型类中的属性一一对应，区分大小写。
        /// </remarks>
        public static IEnumerable<T> ToModel<T>(IDataReader dataReader,
            CancellationToken cancellationToken = new CancellationToken())
            where T : ICloneable, new()
        {
            // The predicate's Read call is what moves to the first row, so the do-while below
            // handles that row before calling Read again; callers must not have read it already.
            // With a null or empty reader the method stops before the using block, so the reader
            // is not disposed here.
            if (dataReader.IsNullOr(r => !r.Read()))
            {
                yield break;
            }

            // Being an iterator, none of this runs until enumeration starts. The reader is
            // disposed when the rows run out, when cancellation ends the loop, or when the
            // enumerator is disposed early.
            using (dataReader)
            {
                T model = default;
                // Properties marked NotFromTableColumn are never filled from the row.
                IEnumerable<PropertyInfo> propArr = typeof(T).GetProperties().Where(p => !p.IsDefined(typeof(NotFromTableColumnAttribute)));
                do
                {
                    // Cancellation is checked once per row, before mapping, and ends the sequence
                    // without throwing.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        //立即退出
                        yield break;
                    }
                    // Each row starts from a new model, so a DBNull column keeps the default.
                    model = new T();

                    foreach (var prop in propArr)
                    {
                        // Unlike the DataTable overload, nothing checks that the reader has this
                        // column before the indexer is used.
                        string realColumnName = prop.GetColumnName();
                        var val = dataReader[realColumnName];
                        // Convert.ChangeType bridges type differences: an Int32 5 from the
                        // database set into a long? property becomes 5L. A value that cannot
                        // convert throws.
                        if (val != DBNull.Value)
                        {
                            // A nullable property takes the value converted to its underlying type.
                            prop.SetValue(model, Convert.ChangeType(val, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType));
                        }
                    }
                    yield return model;
                } while (dataReader.Read());
            }
        }

        public static IEnumerable<T> ToModel<T>(DataTable table,
            CancellationToken cancellationToken = new CancellationToken()) where T : ICloneable, new()
        {
            // A null table or one with no rows yields nothing, and as with the reader overload the
            // work waits until enumeration.
            if (table.IsNullOr(t => t.Rows.Count == 0))
            {
                yield break;
            }
            T model = default;
            IEnumerable<PropertyInfo> propArr = typeof(T).GetProperties().Where(p => !p.IsDefined(typeof(NotFromTableColumnAttribute)));
            foreach (DataRow row in table.Rows)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    yield break;
                }
                model = new T();

                foreach (var prop in propArr)
                {
                    //相对应的数据可以有不同名称，映射加载
                    string realColumnName = prop.GetRealColumn(table);
                    // Columns missing from the table are skipped, leaving the property at the
                    // value new T() gave it, so a table holding only some of the columns still
                    // maps.
                    if (table.Columns.Contains(realColumnName))
                    {
                        var val = row[realColumnName];
                        if (val != DBNull.Value)
                        {
                            prop.SetValue(model, Convert.ChangeType(val, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType));
                        }
                    }
                }
                yield return model;
            }
        }

        /// <summary>
        /// 将模型对象数组，转换成<see cref="DataTable"/>对象
        /// </summary>
        /// <typeparam name="T">MetaData Model Source.</typeparam>
        /// <param name="modelList">data model.</param>
        public static DataTable ToTable<T>(IEnumerable<T> modelList)
        {
            modelList.AssertNotEmpty(nameof(modelList));

            DataTable dataTable = new DataTable();
            // Each column takes its property's type (a nullable property its underlying type, which
            // DataColumn requires), so values are kept as they are rather than as text.
            dataTable.TableName = typeof(T).GetTableName();
            // Only properties without NotToTableColumn become columns, and this array also fixes
            // the order in which values are written.
            PropertyInfo[] propArr = typeof(T).GetProperties().Where(p => !p.IsDefined(typeof(NotToTableColumnAttribute))).ToArray();
            foreach (var prop in propArr)
            {
                // Column names must be distinct: DataColumnCollection.Add throws
                // DuplicateNameException if two properties map to the same name.
                dataTable.Columns.Add(prop.GetColumnName(), Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }

            foreach (T model in modelList)
            {
                // One row per model, in input order, each cell read by reflection from the same
                // property list.
                DataRow dRow = dataTable.NewRow();
                for (int i = 0; i < propArr.Length; i++)
                {
                    // A null property value is stored as DBNull.
                    dRow[propArr[i].GetColumnName()] = propArr[i].GetValue(model) ?? DBNull.Value;
                }
                dataTable.Rows.Add(dRow);
            }
            return dataTable;
        }

        /// <summary>
        /// 根据 <see cref="DataTable "/>中的列信息生成相应数据类
        /// </summary>
        /// <param name="table"><see cref="DataTable "/></param>
        /// <param name="tableName">表名.</param>
        /// <param name="classComment">注释.</param>
        /// <param name="toDirectory">保存路径.</param>
        /// <param name="nameSpace">命名空间.</param>
        /// <param name="inheritBaseModel">是否继承自 <see cref="CloneableBase"/>.</param>
        public static void BuildTheModelClassFromTable(DataTable table, string tableName, string classComment = null, string toDirectory = null, string nameSpace = null, bool inheritBaseModel = true)
        {
            table.AssertNotNull(nameof(table));
            AppUtils.AssertDataValidation(table.Columns.Count > 0, "DataTable's columns is empty");

            tableName.AssertArgumentNotNull(nameof(tableName));
            // The Pascal-cased table name is both the class name and the name each ColumnProperty
            // compares against, so a column that would share the class name gets renamed.
            var modelName = tableName.ToPascal();
            BuildTheModelClassFromColumns(
                columns: table.Columns.Cast<DataColumn>().Select(column => new ColumnProperty(modelName, column.ColumnName, column.DataType)),
                tableName: tableName,
                classComment: classComment,
                toDirectory: toDirectory,
                nameSpace: nameSpace,
                inheritBaseModel: inheritBaseModel
                );
        }

        /// <summary>
        /// 根据定义的列属性，生成相应数据类
        /// </summary>
        /// <param name="columns">column information.</param>
        /// <param name="tableName">表名.</param>
        /// <param name="classComment">注释.</param>
        /// <param name="toDirectory">保存路径.</param>
        /// <param name="nameSpace">命名空间.</param>
        /// <param name="inheritBaseModel">是否继承自 <see cref="CloneableBase"/>.</param>
        public static void BuildTheModelClassFromColumns(IEnumerable<ColumnProperty> columns,
            string tableName, string classComment = null, string toDirectory = null, string nameSpace = null, bool inheritBaseModel = true)
        {
            columns.AssertNotEmpty(nameof(columns));
            tableName.AssertArgumentNotNull(nameof(tableName));

            // A blank namespace falls back to DataModel, and a blank folder falls back to a
            // TableModels folder on the desktop.
            if (nameSpace.IsNullOrBlank())
            {
                nameSpace = "DataModel";
            }

            if (toDirectory.IsNullOrBlank())
            {
                toDirectory = Path.Combine(AppStatics.DeskTopDir, "TableModels");
            }

            // The TableModel is disposed after writing, which clears its column list.
            using (var tableModel = new TableModel(
                nameSpace: nameSpace,
                className: tableName.ToPascal(),
                tableName: tableName,
                inheritBaseModel: inheritBaseModel)
            {
                TableComment = classComment
            })
            {
                tableModel.PropertyCollection.AddRange(columns);
                toDirectory.TryCreateDir();
                string filePath = Path.Combine(toDirectory, tableModel.ClassName + ".cs");
                // An existing file of the same name is deleted first, so AppendAllText creates it
                // afresh and the file holds only the new class text.
                if (filePath.IsFileExists())
                {
                    File.Delete(filePath);
                }
                File.AppendAllText(filePath, tableModel.ToString());
            }
        }

        #region Private class TableModel

        /// <summary>
        /// Holds a namespace, class name, table name and columns, and renders them through ToString
        /// as one C# source file.
        /// </summary>
        private class TableModel : DisposableBase
        {
            private ICollection<ColumnProperty> _propertyCollection;
            public TableModel(string nameSpace, string className, string tableName, bool inheritBaseModel = true)
            {
                this.NameSpace = nameSpace.AssertArgumentNotNull(nameof(nameSpace));
                this.InheritBaseModel = inheritBaseModel;
                this.ClassName = className.AssertArgumentNotNull(nameof(className));
                this.TableName = tableName.AssertArgumentNotNull(nameof(tableName));
            }
            public string NameSpace { get; }
            public bool InheritBaseModel { get; }
            public string ClassName { get; }
            public string TableName { get; }
            public string TableComment { get; set; }

            /// <summary>
            /// Created on first access, which is why ToString tests the backing field to tell a
            /// model with no columns from one that has them.
            /// </summary>
            public ICollection<ColumnProperty> PropertyCollection
            {
                get
                {
                    if (this._propertyCollection == null)
                    {
                        this._propertyCollection = new List<ColumnProperty>();
                    }
                    return this._propertyCollection;
                }
            }

            /// <summary>
            /// Emits the usings, the namespace, an optional doc comment and Table attribute, the
            /// class header and one property per column. It then adds GetSelectCmdText and, when
            /// there are columns, a ToString override.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sB = new StringBuilder();
                string nlLBraceStr = "{".PackInChar(AppStatics.NewLineChars);
                if (this.InheritBaseModel)
                {
                    sB.AppendLine("using IxdaLia.Pure.BaseModels;");
                }
                sB.AppendLine("using System;");
                sB.AppendLine("using System.ComponentModel.DataAnnotations.Schema;");
                sB.Append(AppStatics.NewLineChars + "namespace " + this.NameSpace + nlLBraceStr);
                if (!this.TableComment.IsNullOrBlank())
                {
                    sB.AppendLine("/// <summary>");
                    // Line breaks in the comment are first normalised to \n, then each is followed
                    // by "/// ", so a multi-line comment stays inside the summary.
                    sB.Append("/// " + this.TableComment.Replace("\r\n", "\n").Replace("\n", "\n/// "));
                    sB.AppendLine(AppStatics.NewLineChars + "/// </summary>");
                }

                // Blank or whitespace-only table names get no Table attribute.
                if (this.TableName != null && this.TableName.Trim().Length > 0)
                {
                    sB.AppendLine("[Table(\"" + this.TableName + "\")]");
                }

                string extendsText = string.Empty;

                // With inheritance the class derives from CloneableBase and also lists ICloneable;
                // without it, it lists ICloneable alone and gets a Clone method below.
                if (this.InheritBaseModel)
                {
                    extendsText += " : CloneableBase, ICloneable";
                }
                else
                {
                    extendsText += " : ICloneable";
                }

                sB.Append("public class " + this.ClassName + extendsText + nlLBraceStr);

                if (!this._propertyCollection.IsNullOrEmpty())
                {
                    foreach (var column in this.PropertyCollection)
                    {
                        sB.AppendLine(column.ToString());
                    }
                }

                sB.AppendLine("public virtual string GetSelectCmdText(){return \"SELECT * FROM " + this.TableName + ";\";}");

                // Clone is written only when no base class is inherited, since then nothing else
                // supplies the member ICloneable requires.
                if (!this.InheritBaseModel)
                {
                    sB.AppendLine("public object Clone(){return MemberwiseClone();}");
                }

                // For columns Id and Name in class User, this writes an override returning $"User:
                // [Id={Id}, Name={Name}]".
                if (!this._propertyCollection.IsNullOrEmpty())
                {
                    sB.AppendLine("public override string ToString()" + AppStatics.NewLineChars + "{return $\"" + this.ClassName +
                        ": [" + string.Join(", ", this.PropertyCollection.Select(column => column.PropName + "={" + column.PropName + "}")) + "]\";" + AppStatics.NewLineChars + "}");
                }
                sB.Append(AppStatics.NewLineChars.PackInChar("}"));

                return sB.ToString();
            }

            /// <summary>
            /// Clears and drops the column list; ColumnProperty is a struct, so nothing per column
            /// needs disposing.
            /// </summary>
            protected override void DisposeCore()
            {
                this._propertyCollection?.Clear();
                this._propertyCollection = null;
                // base.
                base.DisposeCore();
            }
        }

        #endregion Private class TableModel

        /// <summary>
        /// Describes one generated property: the database column name, a Pascal-cased property name
        /// and the CLR type.
        /// </summary>
        public struct ColumnProperty
        {
            public ColumnProperty(string modelName, string columnName, Type dataType)
            {
                _modelName = modelName.AssertNotNull(nameof(modelName));
                this.DbFieldName = columnName.AssertNotNull(nameof(columnName));
                this.PropName = columnName.ToPascal();
                // C# forbids a member named like its enclosing class, so a clash, compared
                // ignoring case, gets a Property suffix. If the model and the column both
                // Pascal-case to User, the property becomes UserProperty.
                if (this._modelName.EqualsIgnoreCase(this.PropName, StringComparison.CurrentCultureIgnoreCase))
                {
                    this.PropName = this.PropName + "Property";
                }
                this.DataType = dataType.AssertNotNull(nameof(dataType));
            }

            public Type DataType { get; }
            public string PropName { get; }
            public string DbFieldName { get; }
            private string _modelName;

            public override string ToString()
            {
                // Renders a Column attribute with the database name, then an auto-property typed
                // by the CLR full name, for example [Column("Id")] followed by public System.Int32
                // Id{ get; set; }.
                return "[Column(\"" + this.DbFieldName + "\")]" + AppStatics.NewLineChars + "public " + this.DataType.FullName + " " + this.PropName + "{ get; set; }";
            }
        }
    }

    /// <summary>
    /// Marks properties that ToTable leaves out of the DataTable it builds; reading in ToModel is
    /// governed by NotFromTableColumn instead.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NotToTableColumnAttribute : Attribute
    {
        public NotToTableColumnAttribute()
        {
        }
    }
}
