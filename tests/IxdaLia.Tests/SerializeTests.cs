/*
 * Tests DefaultJsonSerializer and the string extensions round-tripping a record. Also tests
 * CreateWithEmit building objects through the constructor that fits the given arguments.
 */
using System;
using IxdaLia.Atom.Extensions;
using IxdaLia.Atom.Utils.Serialize;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Exceptions;
using Xunit;

namespace IxdaLia.Tests
{
    public class SerializeTests
    {
        public record Item(string Name, int Count);

        [Fact]
        public void Json_RoundTrips_IndentedOnlyInSerializer_NullRejected()
        {
            var item = new Item("a", 2);
            using ISerializer s = new DefaultJsonSerializer();
            var indented = s.Serialize(item);
            Assert.Contains("\n", indented);
            Assert.Equal(item, s.Deserialize<Item>(indented));
            // The extension writes compact JSON, unlike the indented ISerializer output.
            var plain = item.SerializeObject();
            Assert.Equal("{\"Name\":\"a\",\"Count\":2}", plain);
            Assert.Equal(item, plain.DeserializeObject<Item>());
            Assert.Throws<ArgumentNullException>(() => s.Serialize<Item>(null!));
            Assert.Throws<ArgumentNullException>(() => ((string)null!).DeserializeObject<Item>());
        }
    }

    public class ObjectCreateTests
    {
        public class Target
        {
            public Target() => Name = "default";
            /// <summary>
            /// Name and Size accept null but Count does not; the assertions below rely on that
            /// split.
            /// </summary>
            public Target(string? name, int count, int? size) => (Name, Count, Size) = (name, count, size);
            public string? Name { get; }
            public int Count { get; }
            public int? Size { get; }
        }

        [Fact]
        public void CreateWithEmit_PicksConstructor_NullArguments_Errors()
        {
            Assert.Equal("default", typeof(Target).CreateWithEmit<Target>().Name);
            // A value type with no arguments yields its default, 0.
            Assert.Equal(0, typeof(int).CreateWithEmit<int>());
            var t = typeof(Target).CreateWithEmit<Target>("n", 3, 4);
            Assert.Equal(("n", 3, (int?)4), (t.Name, t.Count, t.Size));
            // An int argument is accepted for Tuple<long>'s long parameter.
            Assert.Equal(4L, typeof(Tuple<long>).CreateWithEmit<Tuple<long>>(4).Item1);
            t = typeof(Target).CreateWithEmit<Target>(null!, 3, null!);
            Assert.Equal((null, 3, (int?)null), (t.Name, t.Count, t.Size));
            // A null for the int Count fails with InvalidOperationException, while a single
            // argument matches no constructor at all.
            Assert.Throws<InvalidOperationException>(() => typeof(Target).CreateWithEmit<Target>("n", null!, 4));
            Assert.Throws<MissingMethodException>(() => typeof(Target).CreateWithEmit<Target>("n"));
            // Asking for object as the result type of Target fails with AssertionException.
            Assert.Throws<AssertionException>(() => typeof(Target).CreateWithEmit<object>());
        }
    }
}
