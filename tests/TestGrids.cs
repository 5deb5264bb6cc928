/*
 * Test fixtures for the grid helpers: small row and grid types, an Item class whose properties
 * carry different attribute combinations, and a storage helper holding sample grids. The static
 * constructor of TestStorageHelper builds each grid from bytes written with a BinaryWriter,
 * initialises it with a key byte and a version, and puts it into Storage. GetGsiDictionary maps
 * those same key bytes (1 and 2) to the grid types.
 */
using System.ComponentModel.DataAnnotations;
using Sellerix.JqGrid.Rcl;
using Sellerix.Storage.Attributes;
using Sellerix.Storage.Items;
using Sellerix.Storage.Items.Grids;
using Sellerix.Storage.Web.JqGrid.Rcl.Helpers;
using Sellerix.Types.Structs;

namespace Sellerix.Storage.Web.JqGrid.Rcl.Tests;

public class ColourRow : GridRowStorageItem
{
    [Data(0)] public string Name { get; set; } = "";
}

public class ColourGrid : GridStorageItem
{
    /// <summary>
    /// Two bytes, matching the ushort keys that Colour writes for each row.
    /// </summary>
    public override int InnerGridPrimaryKeyLength => 2;
    public override Type ValueType => typeof(ColourRow);
}

public class ProductRow : GridRowStorageItem
{
    // Declared out of Index order on purpose.
    [Data(1), RelatedGrid(typeof(ColourGrid), nameof(ColourRow.Name))] public int ColourId { get; set; }
    [Data(0)] public string Title { get; set; } = "";
}

public class ProductGrid : GridStorageItem
{
    /// <summary>
    /// One byte, matching the single byte key written for the product row in the static
    /// constructor.
    /// </summary>
    public override int InnerGridPrimaryKeyLength => 1;
    public override Type ValueType => typeof(ProductRow);
}

public enum Colour { Red = 1, Blue = 2 }

/// <summary>The row type a page shows, one property for each branch of Convert.</summary>
public class Item
{
    [GridData(Key = true, DbColumnName = "item_id")] public int Id { get; set; }
    [GridData(DbColumnName = ""), Display(Name = "Title")] public string Name { get; set; } = "";
    [GridData, RelatedGrid(typeof(ColourGrid), nameof(ColourRow.Name))] public int ColourId { get; set; }
    [GridData, RelatedGrid(typeof(ColourGrid), nameof(ColourRow.Name))] public int[] ColourIds { get; set; } = [];
    [GridData] public long[] Numbers { get; set; } = [];
    [GridData] public List<string> Tags { get; set; } = [];
    [GridData] public Vector2<int> Size { get; set; }
    [GridData] public Colour Colour { get; set; }
    [GridData] public DateTime Created { get; set; }
    [GridData] public DateTime? Removed { get; set; }
    [GridData] public int? Count { get; set; }
    [GridData] public Dictionary<Colour, int> Stock { get; set; } = [];
    [GridData] public Item? Parent { get; set; }
    [GridData, DataType(DataType.DateTime)] public int Stamp { get; set; }
    [GridData, DataType(DataType.Date)] public int Day { get; set; }
    [GridData, DataType(DataType.Date)] public int? MaybeDay { get; set; }
    [GridData(CanSearch = false), DataType(DataType.Date)] public int QuietDay { get; set; }
    [GridData(Link = "/items/show"), DataType(DataType.Date)] public int Page { get; set; }
    /// <summary>
    /// The only property here without a GridData attribute.
    /// </summary>
    public string NotShown { get; set; } = "";
}

/// <summary>The caller's map from grid key byte to grid type, and the stored grids all tests read.</summary>
public class TestStorageHelper : IStorageHelper
{
    static TestStorageHelper()
    {
        Storage.Put(Grid<ColourGrid>(1, 1, w => { Colour(w, 3, "Red"); Colour(w, 0x0302, "Grey"); }));
        // Version 2 of grid 1 holds the two version 1 rows plus key 5, "Blue".
        Storage.Put(Grid<ColourGrid>(1, 2, w => { Colour(w, 3, "Red"); Colour(w, 5, "Blue"); Colour(w, 0x0302, "Grey"); }));
        // The row is the byte key 3, then Title "Pen" (Data 0), then ColourId 3 (Data 1), so
        // fields follow Data index order rather than declaration order; ColourId 3 matches the
        // "Red" row of the colour grid.
        Storage.Put(Grid<ProductGrid>(2, 1, w => { w.Write((byte)3); w.Write("Pen"); w.Write(3); }));
    }

    /// <summary>
    /// The static constructor runs before Instance is first read, so the grids are already in
    /// Storage by then.
    /// </summary>
    public static StorageInstanceHelper Instance { get; } = new(new TestStorageHelper());

    public Dictionary<byte, Type> GetGsiDictionary() => new() { [1] = typeof(ColourGrid), [2] = typeof(ProductGrid) };

    public static byte[] Bytes(Action<BinaryWriter> write)
    {
        var stream = new MemoryStream();
        // Disposing the writer flushes it before ToArray, and MemoryStream.ToArray still works on
        // a closed stream.
        using (var writer = new BinaryWriter(stream)) write(writer);
        return stream.ToArray();
    }

    public static void Colour(BinaryWriter writer, ushort key, string name)
    {
        // BinaryWriter writes the ushort as two little-endian bytes, then the string with a length
        // prefix.
        writer.Write(key);
        writer.Write(name);
    }

    private static T Grid<T>(byte key, int version, Action<BinaryWriter> write) where T : GridStorageItem, new()
    {
        var grid = new T();
        grid.Init(new StorageKey(key), Bytes(write), version);
        return grid;
    }
}
