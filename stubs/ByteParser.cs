/*
 * Stand-in for the byte parser library (Sellerix.ByteParser): the data types it can read from bytes,
 * and how each shows a value.
 */
namespace Sellerix.ByteParser.DataTypes
{
    public class BaseDataType(Func<BinaryReader, object> read)
    {
        public object Read(BinaryReader reader) => read(reader);

        public string ToViewString(object? value) => value?.ToString() ?? "";
    }
}

namespace Sellerix.ByteParser
{
    using Sellerix.ByteParser.DataTypes;

    public static class BaseLibrary
    {
        private static readonly Dictionary<Type, BaseDataType> DataTypes = new()
        {
            [typeof(int)] = new BaseDataType(reader => reader.ReadInt32()),
            [typeof(long)] = new BaseDataType(reader => reader.ReadInt64()),
            [typeof(string)] = new BaseDataType(reader => reader.ReadString()),
        };

        /// <summary>The data type that parses values of this type, or null when there is none.</summary>
        public static BaseDataType? GetValue(Type type) => DataTypes.GetValueOrDefault(type);
    }
}
