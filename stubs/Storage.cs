/*
 * Stand-in for the grid storage library (Sellerix.Storage), written from what the library's files call.
 * Keys: a grid is named by one key byte; a row's storage key holds that byte in its low byte and the
 * row's inner key in the bytes above it.
 * Grid bytes, as Init reads them: rows one after another, each its inner key in
 * InnerGridPrimaryKeyLength bytes (little-endian), then its [Data] fields in Index order, each read
 * by its BaseDataType (Int32 and Int64 little-endian, String as BinaryWriter writes it).
 * Storage keeps grids in memory; Put is its own member, standing in for what fills the real store.
 */
using Sellerix.ByteParser;
using Sellerix.ByteParser.DataTypes;
using Sellerix.Extensions;
using Sellerix.Storage.Attributes;
using Sellerix.Storage.Items;
using Sellerix.Storage.Items.Grids;

namespace Sellerix.Storage
{
    public static class Storage
    {
        private static readonly List<GridStorageItem> Grids = new();

        public static void Put(GridStorageItem grid)
        {
            Grids.RemoveAll(x => x.GetType() == grid.GetType() && x.Version == grid.Version);
            Grids.Add(grid);
        }

        /// <summary>The stored grid of that version; the newest without one.</summary>
        public static GridStorageItem GetGrid(Type gridType, int? version = null)
        {
            return Grids.Where(x => x.GetType() == gridType && (version == null || x.Version == version))
                       .MaxBy(x => x.Version)
                   ?? throw new KeyNotFoundException($"No stored grid {gridType.Name} of version {version}.");
        }

        public static BaseStorageItem? Get(StorageKey key, Type valueType, int version)
        {
            return Grids.FirstOrDefault(x => x.ValueType == valueType && x.Version == version)?.Get(key.GetInnerKey);
        }
    }
}

namespace Sellerix.Storage.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DataAttribute(int index) : Attribute
    {
        public int Index { get; } = index;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class RelatedGridAttribute(Type storageGrid, string displayProperty) : Attribute
    {
        public Type StorageGrid { get; } = storageGrid;
        public string DisplayProperty { get; } = displayProperty;
    }
}

namespace Sellerix.Storage.Items
{
    public readonly record struct StorageKey(long Key)
    {
        public long GetInnerKey => Key >> 8;
    }

    /// <summary>Data, Descriptions and BaseDataTypes line up with the [Data] properties in Index order.</summary>
    public abstract class BaseStorageItem
    {
        internal CachedProperty<DataAttribute>[] DataProperties =>
            GetType().GetCachedProperties<DataAttribute>(list => list.OrderBy(x => x.AttributeT.Index).ToList());

        public object[] Data => DataProperties.Select(x => x.PropertyInfo.GetValue(this)!).ToArray();
        public string[] Descriptions => DataProperties.Select(x => x.PropertyInfo.Name).ToArray();
        public BaseDataType[] BaseDataTypes =>
            DataProperties.Select(x => BaseLibrary.GetValue(x.PropertyInfo.PropertyType)!).ToArray();
    }
}

namespace Sellerix.Storage.Items.Grids
{
    public abstract class GridRowStorageItem : BaseStorageItem
    {
    }

    /// <summary>A grid class names its row type and key length; both hold before Init.</summary>
    public abstract class GridStorageItem : BaseStorageItem
    {
        private readonly Dictionary<StorageKey, GridRowStorageItem> _rows = new();

        public abstract int InnerGridPrimaryKeyLength { get; }
        public abstract Type ValueType { get; }
        public StorageKey GridKey { get; private set; }
        public int Version { get; private set; }
        public IReadOnlyDictionary<StorageKey, GridRowStorageItem> BaseValues => _rows;
        public int Count => _rows.Count;

        /// <summary>The row's storage key: the low InnerGridPrimaryKeyLength bytes of innerKey above the grid byte.</summary>
        public StorageKey GetInnerStorageKey(long innerKey) =>
            new((innerKey & (1L << 8 * InnerGridPrimaryKeyLength) - 1) << 8 | (byte)GridKey.Key);

        public GridRowStorageItem? Get(long innerKey) => _rows.GetValueOrDefault(GetInnerStorageKey(innerKey));

        public void Init(StorageKey key, byte[]? bytes, int version)
        {
            GridKey = key;
            Version = version;
            _rows.Clear();
            using var reader = new BinaryReader(new MemoryStream(bytes ?? []));
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var innerKey = 0L;
                for (var i = 0; i < InnerGridPrimaryKeyLength; i++)
                {
                    innerKey |= (long)reader.ReadByte() << 8 * i;
                }
                var row = (GridRowStorageItem)Activator.CreateInstance(ValueType)!;
                foreach (var property in row.DataProperties)
                {
                    var dataType = BaseLibrary.GetValue(property.PropertyInfo.PropertyType)
                                   ?? throw new NotSupportedException(property.PropertyInfo.PropertyType.Name);
                    property.PropertyInfo.SetValue(row, dataType.Read(reader));
                }
                _rows.Add(GetInnerStorageKey(innerKey), row);
            }
        }
    }
}
