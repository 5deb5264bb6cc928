// Plays the web application's part: its own grids, rows and row type, then every job of the library in turn.
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;
using Sellerix.JqGrid.Rcl;
using Sellerix.Storage;
using Sellerix.Storage.Attributes;
using Sellerix.Storage.Items;
using Sellerix.Storage.Items.Grids;
using Sellerix.Storage.Web.JqGrid.Rcl.Helpers;
using Sellerix.Storage.Web.JqGrid.Rcl.Models;

// Null properties are left out when writing, so printed columns and options show only the settings
// that were set.
var json = new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
// The value is serialized as object, so the runtime type's properties are written; a column typed
// as the empty IJqWebGridColumn interface still prints all its record fields.
void Show(string label, object? value) => Console.WriteLine($"{label}: {JsonSerializer.Serialize(value, json)}");

// Colours: one-byte keys, a name each. Products: two-byte keys, a title and a colour.
var colours = Write(w => { w.Write((byte)1); w.Write("Red"); w.Write((byte)2); w.Write("Green"); });
// Each product row is a two-byte little-endian key, then Title as a length-prefixed string and
// ColourId as an Int32. That makes Pen (key 10) point at colour 1 and Cup (key 11) at colour 2.
var products = Write(w => { w.Write((ushort)10); w.Write("Pen"); w.Write(1); w.Write((ushort)11); w.Write("Cup"); w.Write(2); });
var colourGrid = new ColourGrid();
// Key byte 1 must match the byte ShopStorageHelper gives ColourGrid, or the helper cannot find
// this grid by key; the last argument is the version.
colourGrid.Init(new StorageKey(1), colours, 1);
// Put drops any stored grid of the same type and version before adding this one.
Storage.Put(colourGrid);
var productGrid = new ProductGrid();
productGrid.Init(new StorageKey(2), products, 1);
Storage.Put(productGrid);

var helper = new StorageInstanceHelper(new ShopStorageHelper());
// Names the colour grid and the row property whose value is the label in jobs 7 to 9.
var colourName = new RelatedGridAttribute(typeof(ColourGrid), nameof(ColourRow.Name));

// Positional arguments: id, data url, page 1, 120 rows, 50 rows a page, sort by Title ascending,
// then the sort, add, edit, batch-edit, delete, search, refresh and view switches, then the three
// urls. With 120 rows over 50 a page, the tests expect the pager to show.
var paged = new JqWebGridModel<ProductView>(helper, "products", "/products/data", 1, 120, 50, "Title", true, true, true,
    true, false, true, true, true, true, "/products/add", "/products/edit", "/products/delete", isPaginated: true);
Show("1 paged model (LoadOnce, ViewRecords, PgButtons, PgInput)", new[] { paged.LoadOnce, paged.ViewRecords, paged.PgButtons, paged.PgInput });
// The short form takes only the row count, here 2; the tests expect Page 1 and RowPerPage 2, all
// rows loaded at once.
var unpaged = new JqWebGridModel<ProductView>(helper, "all-products", "/products/all", 2);
Show("2 unpaged model (Page, RowPerPage)", new[] { unpaged.Page, unpaged.RowPerPage });
Show("2 unpaged model (LoadOnce, ViewRecords, PgButtons, PgInput)", new[] { unpaged.LoadOnce, unpaged.ViewRecords, unpaged.PgButtons, unpaged.PgInput });
// One column per [GridData] property of ProductView; Note has no such attribute, so it gets no
// column.
foreach (var column in paged.Columns)
{
    Show("3 column", (object)column);
}
var group = new JqWebGridGroupModel(paged, unpaged);
Show("4 group", new[] { group.FirstWebGridModel.Id, group.SecondQuestWebGridModel.Id });
Show("5 grid 2 (rows)", helper.TryGetGridStorageItem(2)?.Count);
// Key byte 9 is not in ShopStorageHelper's dictionary; the tests expect null.
Show("5 grid 9, unknown", helper.TryGetGridStorageItem(9));
// Version 0 with bytes builds a new grid from them instead of reading the store; the bytes hold
// one colour row, key 3, Blue.
var fresh = (GridStorageItem)helper.GetStorageItem(1, 0, Write(w => { w.Write((byte)3); w.Write("Blue"); }))!;
Show("6 fresh grid from bytes (rows, row 3)", new object[] { fresh.Count, ((ColourRow)fresh.Get(3)!).Name });
Show("6 stored grid 1 of version 1 (rows)", ((GridStorageItem)helper.GetStorageItem(1, 1, null)!).Count);
// The low byte 2 names the product grid and the bytes above it the inner key, so 0x0B02 is product
// 11, Cup.
Show("6 row 0x0B02 (title)", ((ProductRow)helper.GetStorageItem(0x0B02, 1, null)!).Title);
// The inner key 0x01000B needs three bytes while product keys take two; the tests expect null for
// such keys.
Show("6 row 0x01000B02, key too wide", helper.GetStorageItem(0x01000B02, 1, null));
Show("7 label of colour 2", helper.GetValueFromRelatedGrid(colourName, 2, out var gridKey));
Show("7 grid key", gridKey);
Show("7 label of colour 7, no such row", helper.GetValueFromRelatedGrid(colourName, 7, out _));
Show("8 row of colour 1 (name)", ((ColourRow)helper.GetRowFromRelatedGrid(colourName, 1)!).Name);
// The second argument picks the grid version; detailed labels read "Name (Red)", the short form at
// the next line plain "Red".
Show("9 colours, detailed", helper.GetViewValuesFromRelatedGrid(colourName, 1));
Show("9 colours, short", helper.GetViewValuesFromRelatedGrid(colourName, 1, false));
// ProductRow has no property named Missing, so each row is described by all its fields.
Show("9 products, all fields", helper.GetViewValuesFromRelatedGrid(new RelatedGridAttribute(typeof(ProductGrid), "Missing"), 1));
Show("10 copied Hashtable", helper.CastDictionary(new Hashtable { ["red"] = 1 }));

// BinaryWriter writes numbers little-endian and strings length-prefixed, the forms Init reads. The
// writer is disposed first so everything is flushed, and MemoryStream.ToArray still works on a
// closed stream.
static byte[] Write(Action<BinaryWriter> write)
{
    var stream = new MemoryStream();
    using (var writer = new BinaryWriter(stream)) write(writer);
    return stream.ToArray();
}

public class ColourRow : GridRowStorageItem
{
    [Data(0)] public string Name { get; set; } = "";
}

public class ColourGrid : GridStorageItem
{
    public override int InnerGridPrimaryKeyLength => 1;
    public override Type ValueType => typeof(ColourRow);
}

public class ProductRow : GridRowStorageItem
{
    [Data(0)] public string Title { get; set; } = "";
    /// <summary>
    /// Index 1 follows Title in the bytes and is read as an Int32 key into the colour grid.
    /// </summary>
    [Data(1), RelatedGrid(typeof(ColourGrid), nameof(ColourRow.Name))] public int ColourId { get; set; }
}

public class ProductGrid : GridStorageItem
{
    public override int InnerGridPrimaryKeyLength => 2;
    public override Type ValueType => typeof(ProductRow);
}

public class ShopStorageHelper : IStorageHelper
{
    /// <summary>
    /// Must agree with the key bytes passed to Init above.
    /// </summary>
    public Dictionary<byte, Type> GetGsiDictionary() => new() { [1] = typeof(ColourGrid), [2] = typeof(ProductGrid) };
}

public enum Size { Small, Large }

public class ProductView
{
    [GridData(Key = true)] public int Id { get; set; }
    [GridData, Display(Name = "Product")] public string Title { get; set; } = "";
    [GridData, RelatedGrid(typeof(ColourGrid), nameof(ColourRow.Name))] public int ColourId { get; set; }
    [GridData] public Size Size { get; set; }
    [GridData] public int[] Ratings { get; set; } = [];
    [GridData] public Dictionary<Size, int> Stock { get; set; } = [];
    /// <summary>
    /// The tests expect an Int32 marked as a date to be formatted and searched as a date.
    /// </summary>
    [GridData, DataType(DataType.Date)] public int Added { get; set; }
    [GridData(Link = "/products/show")] public string Page { get; set; } = "";
    public string Note { get; set; } = "";
}
