/*
 * Builds GUIDs from 10 random bytes and the low 6 bytes of the current UTC millisecond count, put
 * where the chosen database compares them first. This makes IDs created later sort after earlier
 * ones. CreateId uses the type fixed in the constructor, and Create takes the type on each call.
 */
using IxdaLia.Pure.Contracts;
using System;

namespace IxdaLia.Pure.Utils.IdGenerators
{
    public class IdGeneratorSequentialGuid : IIdGenerator<Guid>
    {
        private readonly static System.Security.Cryptography.RandomNumberGenerator RandomNumberGenerator = System.Security.Cryptography.RandomNumberGenerator.Create();
        private readonly SequentialGuidType _sequentialGuidType;
        public IdGeneratorSequentialGuid(SequentialGuidType sequentialGuidType)
        {
            _sequentialGuidType = sequentialGuidType;
        }

        public Guid CreateId()
        {
            return Create(_sequentialGuidType);
        }

        public Guid Create(SequentialGuidType guidType)
        {
            byte[] randomBytes = new byte[10];
            RandomNumberGenerator.GetBytes(randomBytes);

            // Counts milliseconds from DateTime's zero tick. On little-endian hosts the array is
            // reversed to big-endian, so indexes 2 to 7 hold the low 6 bytes, most significant
            // first.
            long timeInMilliseconds = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
            byte[] timestamp = BitConverter.GetBytes(timeInMilliseconds);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(timestamp);
            }

            byte[] guidData = new byte[16];

            switch (guidType)
            {
                case SequentialGuidType.MysqlOrPostgresql:
                case SequentialGuidType.Oracle:
                    // The timestamp fills bytes 0 to 5 and random data fills bytes 6 to 15.
                    Buffer.BlockCopy(timestamp, 2, guidData, 0, 6);
                    Buffer.BlockCopy(randomBytes, 0, guidData, 6, 10);

                    // The Guid constructor reads the first 4 bytes and the next 2 as little-endian
                    // integers. Reversing them here makes the GUID's text form show the timestamp
                    // in big-endian order.
                    if (guidType == SequentialGuidType.MysqlOrPostgresql && BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(guidData, 0, 4);
                        Array.Reverse(guidData, 4, 2);
                    }
                    break;

                // Random data comes first and the timestamp takes the last 6 bytes, which SQL
                // Server compares first when it orders uniqueidentifier values.
                case SequentialGuidType.SqlServer:
                    Buffer.BlockCopy(randomBytes, 0, guidData, 0, 10);
                    Buffer.BlockCopy(timestamp, 2, guidData, 10, 6);
                    break;
            }
            return new Guid(guidData);
        }
    }
}
