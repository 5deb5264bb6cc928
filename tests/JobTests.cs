/*
 * Runs each job of the grid library once against one shared StorageInstanceHelper. As these tests
 * read the store, it holds a colour grid under key byte 1 and a product grid under key byte 2. The
 * colour grid's newest version, 2, has rows 3 Red, 5 Blue and 770 Grey; version 1 has only Red and
 * Grey. The product grid has row 3, Pen, of colour 3. Model tests compare a JqWebGridModel<Item>'s
 * settings and columns, while storage tests check the grid, row or label the helper returns. Every
 * assertion rests on that fixed content, so a test that changed the store would upset the others.
 */
using System.Collections;
using Sellerix.JqGrid.Rcl.Models;
using Sellerix.Storage.Attributes;
using Sellerix.Storage.Items;
using Sellerix.Storage.Web.JqGrid.Rcl.Models;

namespace Sellerix.Storage.Web.JqGrid.Rcl.Tests;

/// <summary>One test for each job the library offers.</summary>
public class JobTests
{
    private static readonly Helpers.StorageInstanceHelper Helper = TestStorageHelper.Instance;
    private static readonly RelatedGridAttribute ColourName = new(typeof(ColourGrid), nameof(ColourRow.Name));

    [Fact]
    public void PagedModelKeepsItsSettingsAndShowsThePagerForMoreRowsThanAPage()
    {
        // 51 rows over 50 a page is one row more than fits, so the pager must show.
        var model = new JqWebGridModel<Item>(Helper, "items", "/items/data", 2, 51, 50, "Name", true, false, true,
            true, false, true, false, true, false, "/items/add", "/items/edit", "/items/delete", isPaginated: true);

        Assert.Equal(("items", "/items/data", 2, 51, 50, "Name"),
            (model.Id, model.Url, model.Page, model.CountOfRow, model.RowPerPage, model.SortColumn));
        Assert.Equal((true, false, true, true, false, true, false, true, false),
            (model.IsAsc, model.CanSort, model.CanAdd, model.CanEdit, model.CanBatchEdit, model.CanDel,
                model.CanSearch, model.CanRefresh, model.CanView));
        Assert.Equal(("/items/add", "/items/edit", "/items/delete"), (model.AddUrl, model.EditUrl, model.DeleteUrl));
        // A paged model loads page by page, so LoadOnce is false.
        Assert.Equal((false, true, true, true), (model.LoadOnce, model.ViewRecords, model.PgButtons, model.PgInput));
        Assert.Equal(18, model.Columns.Count);
    }

    [Fact]
    public void UnpagedModelLoadsOnePageOfAllRowsAtOnce()
    {
        // With only the row count given, the tests expect that count as both CountOfRow and
        // RowPerPage.
        var model = new JqWebGridModel<Item>(Helper, "items", "/items/data", 120);

        Assert.Equal((1, 120, 120), (model.Page, model.CountOfRow, model.RowPerPage));
        Assert.Equal((true, false, false, false), (model.LoadOnce, model.ViewRecords, model.PgButtons, model.PgInput));
    }

    [Fact]
    public void ConvertMakesOneColumnPerGridDataPropertyInOrder()
    {
        var columns = new JqWebGridModel<Item>(Helper, "items", "/items/data", 10).Columns.Cast<JqWebGridColumn>().ToList();

        // Every Item property but the last becomes a column, in declaration order.
        Assert.Equal(typeof(Item).GetProperties().SkipLast(1).Select(x => x.Name), columns.Select(x => x.Name));
        // The index "item_id" differs from the name, so the column's database name is used for it.
        Assert.Equal(("Id", "item_id", true, "right", "int"),
            (columns[0].Label, columns[0].Index, columns[0].Key, columns[0].Align, columns[0].SortType));
        Assert.All(columns, x => Assert.True(x.EditRules.Required));
    }

    [Fact]
    public void GroupHoldsTwoGrids()
    {
        var first = new JqWebGridModel<Item>(Helper, "first", "/first", 1);
        var second = new JqWebGridModel<Item>(Helper, "second", "/second", 1);

        var group = new JqWebGridGroupModel(first, second);

        Assert.Same(first, group.FirstWebGridModel);
        Assert.Same(second, group.SecondQuestWebGridModel);
    }

    [Fact]
    public void GridByKeyByteIsTheStoredVersionOrTheNewest()
    {
        // Without a version the newest grid is given (three rows); version 1 holds two.
        Assert.Equal(3, Helper.TryGetGridStorageItem(1)!.Count);
        Assert.Equal(2, Helper.TryGetGridStorageItem(1, 1)!.Count);
        Assert.Null(Helper.TryGetGridStorageItem(9));
    }

    [Fact]
    public void ItemByStorageKeyIsAFreshGridAStoredGridOrARow()
    {
        var bytes = TestStorageHelper.Bytes(w => TestStorageHelper.Colour(w, 7, "Lime"));

        // Version 0 with bytes builds a new grid keyed by the byte, leaving the stored one as it
        // was, as the next check shows.
        var fresh = (ColourGrid)Helper.GetStorageItem(1, 0, bytes)!;
        Assert.Equal(new StorageKey(1), fresh.GridKey);
        Assert.Equal("Lime", ((ColourRow)fresh.Get(7)!).Name);

        Assert.Equal(2, ((ColourGrid)Helper.GetStorageItem(1, 1, null)!).Count);
        // 3 << 8 | 2 is 0x0302: grid byte 2, inner key 3, the Pen row.
        Assert.Equal("Pen", ((ProductRow)Helper.GetStorageItem(3 << 8 | 2, 1, null)!).Title);
    }

    [Fact]
    public void LabelOfARelatedValueIsItsRowsDisplayProperty()
    {
        Assert.Equal("Red", Helper.GetValueFromRelatedGrid(ColourName, 3, out var gridKey));
        Assert.Equal(new StorageKey(1), gridKey);
        // No colour row has key 4, which gives an empty label.
        Assert.Equal("", Helper.GetValueFromRelatedGrid(ColourName, 4, out _));
    }

    [Fact]
    public void RowOfARelatedKeyOrNullForAKeyThatCannotConvert()
    {
        // The string "5" converts to key 5; "blue" cannot convert, which gives null.
        Assert.Equal("Blue", ((ColourRow)Helper.GetRowFromRelatedGrid(ColourName, "5")!).Name);
        Assert.Null(Helper.GetRowFromRelatedGrid(ColourName, "blue"));
    }

    [Fact]
    public void LookupListOfARelatedGridIsDetailedShortOrAllFields()
    {
        Assert.Equal(new Dictionary<string, string> { ["3"] = "Name (Red)", ["5"] = "Name (Blue)", ["770"] = "Name (Grey)" },
            Helper.GetViewValuesFromRelatedGrid(ColourName, 2));
        Assert.Equal(new Dictionary<string, string> { ["3"] = "Red", ["770"] = "Grey" },
            Helper.GetViewValuesFromRelatedGrid(ColourName, 1, false));
        // With no property named Missing, all fields are joined by " | ". The related ColourId
        // shows as its key, a dash and the colour's detailed label.
        Assert.Equal(new Dictionary<string, string> { ["3"] = "Title (Pen) | ColourId (3 - Name (Red))" },
            Helper.GetViewValuesFromRelatedGrid(new RelatedGridAttribute(typeof(ProductGrid), "Missing"), 1));
    }

    [Fact]
    public void CastDictionaryCopiesANonGenericDictionary()
    {
        var copy = Helper.CastDictionary(new Hashtable { [1] = "one", ["two"] = 2 });

        Assert.Equal(new Dictionary<object, object> { [1] = "one", ["two"] = 2 }, copy);
    }
}
