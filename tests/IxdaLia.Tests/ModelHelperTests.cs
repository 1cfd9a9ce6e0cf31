/*
 * Checks that ModelHelper maps rows to UserInfo objects and objects back to rows, and that it
 * writes model class source files. Table builds one shared two-row table that feeds both the
 * reader path and the table path. AssertRows holds the expected values for every read, so all
 * three mapping tests agree on one rule set: Column names are used, DBNull leaves the property
 * default, and Extra is skipped. The class-file test writes into a fresh temp directory and
 * deletes it afterwards.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.IO;
using System.Linq;
using IxdaLia.Pure.BaseModels;
using IxdaLia.Pure.Utils;
using Xunit;

namespace IxdaLia.Tests
{
    public class ModelHelperTests
    {
        /// <summary>
        /// The Table name is the name ToTable's result is expected to carry. Extra has both
        /// exclusion attributes, so it is expected to be neither filled on read nor emitted as a
        /// column.
        /// </summary>
        [Table("user_info")]
        public class UserInfo : CloneableBase
        {
            public int Id { get; set; }
            [Column("user_name")] public string? Name { get; set; }
            public double Score { get; set; }
            public int? Age { get; set; }
            [NotFromTableColumn, NotToTableColumn] public string? Extra { get; set; }
        }

        /// <summary>
        /// Row two holds DBNull in Score (non-nullable) and Age (nullable). Extra holds real
        /// values, so a null Extra after reading shows the column was ignored.
        /// </summary>
        private static DataTable Table()
        {
            var table = new DataTable("user_info");
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("user_name", typeof(string));
            table.Columns.Add("Score", typeof(double));
            table.Columns.Add("Age", typeof(int));
            table.Columns.Add("Extra", typeof(string));
            table.Rows.Add(1, "ann", 5.5, 7, "x");
            table.Rows.Add(2, "bob", DBNull.Value, DBNull.Value, "y");
            return table;
        }

        private static void AssertRows(UserInfo[] rows)
        {
            // Row two expects Score 0d and Age null, because DBNull leaves each property at its
            // own default.
            Assert.Equal(new[] { (1, "ann", 5.5, (int?)7), (2, "bob", 0d, null) }, rows.Select(r => (r.Id, r.Name!, r.Score, r.Age)));
            Assert.All(rows, r => Assert.Null(r.Extra));
        }

        [Fact]
        public void ToModelFromReaderMapsRowsAndLeavesDbNullAtTheDefault() =>
            AssertRows(ModelHelper.ToModel<UserInfo>(Table().CreateDataReader()).ToArray());

        [Fact]
        public void ToModelFromTableMapsRowsAndLeavesDbNullAtTheDefault() =>
            AssertRows(ModelHelper.ToModel<UserInfo>(Table()).ToArray());

        [Fact]
        public void ToTableWritesMappedColumnsThatReadBack()
        {
            // Bob leaves Score at 0 and Age null, so his row should carry 0d and DBNull.Value.
            var models = new[] { new UserInfo { Id = 1, Name = "ann", Score = 5.5, Age = 7, Extra = "x" }, new UserInfo { Id = 2, Name = "bob" } };
            DataTable table = ModelHelper.ToTable(models);
            Assert.Equal("user_info", table.TableName);
            Assert.Equal(new[] { "Id", "user_name", "Score", "Age" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { 2, "bob", 0d, DBNull.Value }, table.Rows[1].ItemArray);
            // Reading the generated table back must give the source table's values, with Extra
            // null even though ann's model set it.
            AssertRows(ModelHelper.ToModel<UserInfo>(table).ToArray());
        }

        [Fact]
        public void BuildModelClassWritesOneFreshClassFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "models-" + Guid.NewGuid().ToString("N"));
            try
            {
                ModelHelper.BuildTheModelClassFromTable(Table(), "user_info", "Users", dir);
                ModelHelper.BuildTheModelClassFromTable(Table(), "user_info", "Users", dir);
                string code = File.ReadAllText(Path.Combine(dir, "UserInfo.cs"));
                // One occurrence splits the text into two pieces and Skip(1) leaves one, so the
                // second call must replace the file rather than append to it.
                Assert.Single(code.Split("namespace DataModel").Skip(1));
                Assert.Contains("/// Users", code);
                Assert.Contains("[Table(\"user_info\")]", code);
                Assert.Contains("public class UserInfo : CloneableBase, ICloneable", code);
                Assert.Contains("[Column(\"user_name\")]" + Environment.NewLine + "public System.String UserName{ get; set; }", code);
                Assert.Contains("public System.Double Score{ get; set; }", code);

                // A property named like its class, which C# forbids, is expected to come out as
                // ItemProperty. With false as the last argument, the class is expected to have no
                // CloneableBase base.
                var columns = new[] { new ModelHelper.ColumnProperty("Item", "item", typeof(long)) };
                ModelHelper.BuildTheModelClassFromColumns(columns, "item", null, dir, "My.Models", false);
                code = File.ReadAllText(Path.Combine(dir, "Item.cs"));
                Assert.Contains("namespace My.Models", code);
                Assert.Contains("public class Item : ICloneable", code);
                Assert.Contains("public System.Int64 ItemProperty{ get; set; }", code);
                Assert.Contains("public object Clone(){return MemberwiseClone();}", code);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
