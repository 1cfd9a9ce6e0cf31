/*
 * Exercises the extension methods through small fixture types: collection and dictionary helpers,
 * expression building, file and folder helpers, lock handles, attribute-based names and
 * descriptions, object construction and value conversion. Each test runs a short chain of calls on
 * one value and asserts the state after each step, so every expected value depends on the steps
 * before it in that test. The file test works inside a uniquely named temp folder, which its
 * finally block deletes recursively.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using IxdaLia.Pure.Exceptions;
using IxdaLia.Pure.Extensions;
using Xunit;

namespace IxdaLia.Tests
{
    public class ExtensionTests
    {
        /// <summary>
        /// P has a Next of its own type so that a dotted path such as Next.Name can be built.
        /// </summary>
        public class P { public int Age { get; set; } public string Name { get; set; } = ""; public P? Next { get; set; } }

        [Table("t_user")]
        public class UserRow { [Column("user_name")] public string Name { get; set; } = ""; [Description("年龄")] public int Age { get; set; } }

        public class order_line { }

        public enum Color { [Description("红")] Red, Green }

        public class Made
        {
            public object? O; public int N; public string? S;
            public Made() { }
            public Made(object o, int n = 7, string s = "d") { O = o; N = n; S = s; }
        }

        [Fact]
        public async Task Collections_AddRemoveResize()
        {
            ICollection<int> c = new List<int> { 1 };
            c.AddRange(new[] { 2, 3 });
            // With c holding 1, 2, 3, the input 1, 4, 4, 5 adds and returns only 4 and 5: 1 is
            // already present and the second 4 is skipped, which leaves c as 1 to 5.
            Assert.Equal(new[] { 4, 5 }, c.AddIfItemsNotWhileOrNotContains(new[] { 1, 4, 4, 5 }));
            Assert.False(c.AddIfItemNotWhileOrNotExists(4));
            // No item exceeds 9, so the factory's 10 is added and true is returned.
            Assert.True(c.AddIfNotAnyWhile(x => x > 9, () => 10));
            // RemoveAll returns the removed items, 5 and 10, which leaves 1 to 4.
            Assert.Equal(new[] { 5, 10 }, c.RemoveAll(x => x >= 5));
            Assert.Equal(new[] { 1, 2, 3, 4 }, c.WhereIf(false, x => false));
            Assert.Equal(9, c.GetOrAdd(x => x > 8, () => 9));
            // 9 now matches, so it is returned and the factory's 10 is not added.
            Assert.Equal(9, c.GetOrAdd(x => x > 8, () => 10));
            Assert.Equal(new[] { 1, 2, 3, 4, 9 }, c);
            ICollection<int> set = new HashSet<int>();
            // AddRange returns the collection itself; the set keeps a single 1, so Count is 2.
            Assert.Equal(2, set.AddRange(new[] { 1, 1, 2 }).Count);
            var d = new Dictionary<string, int>();
            Assert.Equal(1, d.GetOrAdd("a", () => 1));
            Assert.Equal(1, d.GetOrAdd("a", () => 2));
            Assert.Equal(3, await d.GetOrAddAsync("z", () => Task.FromResult(3)));
            Assert.True(d.AddIfNotContainsKey("b", 2));
            Assert.False(d.AddIfNotContainsKey("b", 3));
            // Growing pads the array with factory values and shrinking keeps the front items; a
            // size of 0 throws AssertionException.
            Assert.Equal(new[] { 1, 2, 9, 9 }, new[] { 1, 2 }.ReSizeToArray(4, () => 9));
            Assert.Equal(new[] { 1 }, new[] { 1, 2 }.ReSizeToArray(1, () => 9));
            Assert.Throws<AssertionException>(() => new[] { 1 }.ReSizeToArray(0, () => 9));
        }

        [Theory]
        [InlineData(Operator.Equal, 30, true)]
        [InlineData(Operator.NotEqual, 30, false)]
        [InlineData(Operator.Greater, 29, true)]
        [InlineData(Operator.GreaterEqual, 31, false)]
        [InlineData(Operator.Less, 31, true)]
        [InlineData(Operator.LessEqual, 29, false)]
        [InlineData(Operator.Starts, "Al", true)]
        [InlineData(Operator.Ends, "ce", true)]
        [InlineData(Operator.Contains, "x", false)]
        public void Expressions_ToOperation_EachOperator(Operator op, object value, bool expected)
        {
            var p = Express.CreateParameter<P>();
            // String values test the dotted path Next.Name and other values test Age, which is 30.
            // For example, Greater with 29 gives 30 > 29, true, and LessEqual with 29 gives false.
            var member = p.ToPropertyOrField(value is string ? "Next.Name" : "Age");
            var f = member.ToOperation(op, value).ToLambda<Func<P, bool>>(p).Compile();
            Assert.Equal(expected, f(new P { Age = 30, Next = new P { Name = "Alice" } }));
        }

        [Fact]
        public void Expressions_CombineAndRejectStringOperatorOnExpression()
        {
            var p = Express.CreateParameter<P>();
            var age = p.ToPropertyOrField("Age");
            // The lambda tests Age > 1 or Age == 0: Age 0 passes through the second branch, and
            // Age -1 fails both.
            var f = age.ToOperation(Operator.Greater, Expression.Constant(1)).ToOr(age.ToEqual(Expression.Constant(0)))
                .ToLambda<Func<P, bool>>(p).Compile();
            Assert.True(f(new P { Age = 0 }));
            Assert.False(f(new P { Age = -1 }));
            // Contains with an Expression operand throws ArgumentOutOfRangeException, while the
            // same operator with a plain string value works in the theory above.
            Assert.Throws<ArgumentOutOfRangeException>(() => age.ToOperation(Operator.Contains, Expression.Constant(1)));
        }

        [Fact]
        public void Files_CreateCopyDelete()
        {
            var root = Path.Combine(Path.GetTempPath(), "ext" + Guid.NewGuid().ToString("N"));
            try
            {
                var src = Path.Combine(root, "src");
                // TryCreateDir creates the missing folders a and b and returns the path, so the
                // result can be used at once.
                var deep = Path.Combine(src, "a", "b").TryCreateDir();
                Assert.True(deep.IsDirectoryEmpty());
                File.WriteAllText(Path.Combine(deep, "f.txt"), "x");
                // CopyDirTo copies the folder itself, so the file lands under dst/src;
                // CopyDirContentTo copies only what is inside, giving src3/a/b.
                Assert.True(src.CopyDirTo(Path.Combine(root, "dst")));
                Assert.Equal(Path.Combine(root, "dst", "src", "a", "b", "f.txt"), Assert.Single(Path.Combine(root, "dst").GetFiles()));
                Assert.True(src.CopyDirTo(src + "2") && src.CopyDirContentTo(src + "3"));
                Assert.True(File.Exists(Path.Combine(src + "2", "src", "a", "b", "f.txt")) && File.Exists(Path.Combine(src + "3", "a", "b", "f.txt")));
                // The three entries under src are a, a/b and f.txt, so GetContents counts folders
                // as well as files and goes down into subfolders.
                Assert.Equal(3, src.GetContents().Count());
                Assert.True(deep.IsSubDirectoryOf(root));
                Assert.False(root.IsSubDirectoryOf(deep));
                // A sibling with a dot in its name is not taken for a parent.
                Assert.False(src.IsSubDirectoryOf(Path.Combine(root, "v1.2")));
                // Day folders are nested as year, month and day, without zero padding.
                Assert.EndsWith(Path.Combine("2024", "1", "2"), root.TryCreateSomeDayDir(new DateTime(2024, 1, 2)));
                Assert.True(root.CopyDayLogTo(root + "_bak", new DateTime(2024, 1, 2)) && Directory.Exists(root + "_bak"));
                // Directory.Delete without recursion works only on an empty folder, so the backup
                // of the empty day folder is expected to hold nothing.
                Directory.Delete(root + "_bak");
                var relative = Guid.NewGuid().ToString("N");
                // A relative base path is created under the current directory and removed right
                // after.
                Assert.True(relative.TryCreateSomeDayDir(new DateTime(2024, 1, 2)).IsDirectoryExists());
                Directory.Delete(relative, true);
                Assert.Equal("txt", "f.txt".GetFileType());
                // deep still holds f.txt, so it is kept and false is returned; once the file is
                // deleted, the same call removes the folder.
                Assert.False(deep.DeleteDirIfEmptyOr());
                Assert.True(Path.Combine(deep, "f.txt").DeleteFileIfExistOr());
                Assert.True(deep.DeleteDirIfEmptyOr());
                Assert.False(deep.IsDirectoryExists());
                // Copying a folder into its own subfolder is refused with
                // OperationValidationException.
                Assert.Throws<OperationValidationException>(() => src.CopyDirTo(Path.Combine(src, "x")));
                // TryCreateDir rejects a bare name that has no separator.
                Assert.Throws<ArgumentOutOfRangeException>(() => "noSeparator".TryCreateDir());
                // A UNC path needs both a server and a share, and a drive letter alone counts as
                // valid; whitespace does not.
                Assert.True(@"\\srv\share".IsValidPath() && "C:".IsValidPath());
                Assert.False(@"\\srv".IsValidPath() || " ".IsValidPath());
            }
            finally { Directory.Delete(root, true); }
        }

        [Fact]
        public async Task Locks_HoldAndReleaseOnlyWhatWasTaken()
        {
            var o = new object();
            // Locking holds the monitor while the delegate runs and releases it when the delegate
            // returns.
            Assert.True(o.Locking(() => Monitor.IsEntered(o)));
            Assert.False(Monitor.IsEntered(o));
            var rw = new ReaderWriterLockSlim();
            using (rw.GetReadLock()) Assert.True(rw.IsReadLockHeld);
            using (rw.GetWriteLock()) Assert.True(rw.IsWriteLockHeld);
            Assert.False(rw.IsReadLockHeld || rw.IsWriteLockHeld);
            var s = new SemaphoreSlim(1, 1);
            var h = await s.LockAsync();
            Assert.Equal(0, s.CurrentCount);
            h.Dispose();
            // The second Dispose leaves the count at 1, so the handle releases only once.
            h.Dispose();
            Assert.Equal(1, s.CurrentCount);
            using (s.Lock())
            {
                // Timed attempts that fail throw TimeoutException and take nothing, so the count
                // stays 0 until the held handle is disposed.
                Assert.Throws<TimeoutException>(() => s.Lock(10));
                await Assert.ThrowsAsync<TimeoutException>(() => s.LockAsync(TimeSpan.FromMilliseconds(10)));
                Assert.Equal(0, s.CurrentCount);
            }
            Assert.Equal(1, s.CurrentCount);
        }

        [Fact]
        public void MemberInfo_NamesDescriptionsAndTypeTests()
        {
            Assert.Equal("t_user", typeof(UserRow).GetTableName());
            // Without a Table attribute, the snake_case class name becomes OrderLine.
            Assert.Equal("OrderLine", typeof(order_line).GetTableName());
            var name = typeof(UserRow).GetProperty("Name")!;
            var age = typeof(UserRow).GetProperty("Age")!;
            Assert.Equal("user_name", name.GetColumnName());
            Assert.Equal("Age", age.GetColumnName());
            var table = new DataTable();
            table.Columns.Add("Name");
            // The table has a Name column but no user_name column, and Name is returned.
            Assert.Equal("Name", name.GetRealColumn(table));
            Assert.Equal("年龄", age.GetDescription());
            Assert.Equal("Name", name.GetDescription());
            // Enum members without a Description fall back to their names.
            Assert.Equal(new[] { "红", "Green" }, typeof(Color).GetEnumDescriptions());
            Assert.True(typeof(List<int>).IsChildOfGenericType(typeof(IEnumerable<>)));
            Assert.False(typeof(string).IsChildOfGenericType(typeof(List<>)));
            Assert.True(typeof(List<int>).IsChildOfUnGenericType(typeof(IList)));
            Assert.False(typeof(Color).IsChildOfUnGenericType(typeof(ValueType)));
            Assert.True(typeof(List<int>).IsGenericCollection());
            Assert.False(typeof(string).IsGenericCollection());
            // A closed generic type is rejected as the target.
            Assert.Throws<ArgumentOutOfRangeException>(() => typeof(List<int>).IsChildOfGenericType(typeof(List<int>)));
            // ToList is needed because the check runs only when the sequence is enumerated.
            Assert.Throws<ArgumentOutOfRangeException>(() => typeof(int).GetEnumDescriptions().ToList());
        }

        [Fact]
        public void ObjectCreate_ByExpressionAndReflection()
        {
            Assert.NotNull(typeof(Made).CreateWithExpression<Made>());
            Assert.NotNull(typeof(Made).CreateWithReflect<Made>());
            // The single argument 5 picks Made(object, int, string) and fills in the defaults,
            // giving 5, 7 and "d".
            var m = typeof(Made).CreateWithExpression<Made>(5);
            Assert.Equal((5, 7, "d"), ((int)m.O!, m.N, m.S));
            m = typeof(Made).CreateWithExpression<Made>("a", 2);
            Assert.Equal(("a", 2, "d"), ((string)m.O!, m.N, m.S));
            // An explicit null is kept rather than replaced by the default.
            m = typeof(Made).CreateWithExpression<Made>("a", 2, null);
            Assert.Equal(("a", 2, null), ((string)m.O!, m.N, m.S));
            // The int argument 4 is widened to fit the long parameter of Tuple<long>.
            Assert.Equal(4L, typeof(Tuple<long>).CreateWithExpression<Tuple<long>>(4).Item1);
            m = typeof(Made).CreateWithReflect<Made>("a", 2, "s");
            Assert.Equal(("a", 2, "s"), ((string)m.O!, m.N, m.S));
            // Asking for object instead of Made throws AssertionException, and two doubles match
            // no constructor, which gives MissingMethodException.
            Assert.Throws<AssertionException>(() => typeof(Made).CreateWithExpression<object>());
            Assert.Throws<MissingMethodException>(() => typeof(Made).CreateWithExpression<Made>(1.5, 2.5));
        }

        [Fact]
        public void Objects_ConvertAndTest()
        {
            var g = Guid.NewGuid();
            Assert.Equal(1.5, "1.5".To<double>());
            Assert.Equal(g, g.ToString().To<Guid>());
            Assert.Equal(new DateTime(2024, 1, 2), "2024-01-02".To<DateTime>());
            // A long is taken as ticks, so 5 gives the DateTime of 5 ticks.
            Assert.Equal(new DateTime(5), 5L.To<DateTime>());
            // Enum names match without regard to case, and an int maps by value, 1 being Green.
            Assert.Equal(Color.Green, "green".To<Color>());
            Assert.Equal(Color.Green, 1.To<Color>());
            // A bad int string throws InvalidCastException, whereas a bad Guid string throws
            // FormatException.
            Assert.Throws<InvalidCastException>(() => "x".To<int>());
            Assert.Throws<FormatException>(() => "x".To<Guid>());
            // Both bounds are inclusive: 5 is in 1 to 5, while 6 is not.
            Assert.True(5.IsInRange(1, 5) && 2.IsIn(new[] { 1, 2 }));
            Assert.False(6.IsInRange(1, 5));
            // Values are clamped: 9 becomes 5 and -2 becomes 1; equal bounds throw.
            Assert.Equal((5, 1), (9.LimitInRange(1, 5), (-2).LimitInRange(1, 5)));
            Assert.Throws<ArgumentOutOfRangeException>(() => 3.LimitInRange(3, 3));
            // Without a predicate, IsNullOr tests only for null and IsNotNullAnd only for
            // non-null.
            Assert.True(((string?)null).IsNullOr() && "".IsNullOr(s => s.Length == 0) && "a".IsNotNullAnd());
            Assert.False("a".IsNullOr(s => s.Length == 0) || "a".IsNotNullAnd(s => s.Length > 1));
            var n = 0;
            // Each call returns the value for chaining. The DoIf with false is skipped, while the
            // x == 1 DoIf and DoIfNotNull run, so n ends at 2.
            1.DoIf(_ => n++, false).DoIf(_ => n++, x => x == 1).DoIfNotNull(_ => n++);
            Assert.Equal(2, n);
        }
    }
}
