/*
 * Checks how JqWebGridModel<Item> turns each property type and attribute into column settings, and
 * how the helper answers keys and lookups that miss. The columns are built once for a ten-row
 * model and kept by name, so each test reads the columns it needs from that one set. ColourOptions
 * is the select list expected for any value tied to the colour grid: each row of the newest
 * version as key:key - detailed label. Arrays, vectors, enums, dates, dictionaries and other
 * classes each get editor and formatter names that the page's client functions must define.
 */
using Sellerix.JqGrid.Rcl.Models;
using Sellerix.Storage.Attributes;
using Sellerix.Storage.Web.JqGrid.Rcl.Models;

namespace Sellerix.Storage.Web.JqGrid.Rcl.Tests;

/// <summary>The rules, branches and error paths the jobs rest on.</summary>
public class RuleTests
{
    private static readonly Helpers.StorageInstanceHelper Helper = TestStorageHelper.Instance;
    /// <summary>
    /// For row 770 the entry reads 770:770 - Name (Grey): the key, then the key, a dash and the
    /// label.
    /// </summary>
    private const string ColourOptions = "3:3 - Name (Red);5:5 - Name (Blue);770:770 - Name (Grey)";

    private static readonly Dictionary<string, JqWebGridColumn> Columns =
        new JqWebGridModel<Item>(Helper, "items", "/items/data", 10).Columns.Cast<JqWebGridColumn>()
            .ToDictionary(x => x.Name);

    /// <summary>
    /// Only array and list columns carry these options; a cast on any other column fails.
    /// </summary>
    private static EditOptionsOtherOptionsForArrray ArrayOptions(string name) =>
        (EditOptionsOtherOptionsForArrray)Columns[name].EditOptions.OtherOptions!;

    [Fact]
    public void ArraysAndListsGetTheArrayEditorWithTheirItemTypeOrTheRelatedSelect()
    {
        foreach (var name in new[] { "Numbers", "Tags", "ColourIds" })
        {
            var column = Columns[name];
            Assert.Equal(("custom", "CustomFormatterArray", "CustomDataInitArray", "CustomValueArray", "CustomElementArray"),
                (column.EditType, column.Formatter, column.EditOptions.DataInit, column.EditOptions.CustomValue,
                    column.EditOptions.CustomElement));
            // Array editors can add and delete items, which are separated by a newline.
            Assert.Equal((true, true, "\n"), (ArrayOptions(name).CanAdd, ArrayOptions(name).CanDelete, ArrayOptions(name).Separator));
        }
        // The inner type is named by the item's CLR type name.
        Assert.Equal("Int64", ArrayOptions("Numbers").InnerType);
        Assert.Equal("String", ArrayOptions("Tags").InnerType);
        var related = ArrayOptions("ColourIds");
        // Items that point into a related grid become a Select with the same list for display and
        // for editing.
        Assert.Equal(("Select", ColourOptions, ColourOptions),
            (related.InnerType, related.InnerTypeOptions!.FormatOptions!.Value, related.InnerTypeOptions.EditOptions!.Value));
    }

    [Fact]
    public void VectorsGetTheStringEditor()
    {
        // The Size column is a vector, which is edited as a string.
        var column = Columns["Size"];

        Assert.Equal(("custom", "CustomFormatterString", "CustomDataInitString", "CustomValueString", "CustomElementString"),
            (column.EditType, column.Formatter, column.EditOptions.DataInit, column.EditOptions.CustomValue,
                column.EditOptions.CustomElement));
    }

    [Fact]
    public void EnumsAndRelatedValuesAreSelects()
    {
        var colour = Columns["Colour"];
        // Enum options are "number:name" pairs, the same for display and editing.
        Assert.Equal(("select", "select", "1:Red;2:Blue", "1:Red;2:Blue"),
            (colour.EditType, colour.Formatter, colour.EditOptions.Value, ((FormatOptions)colour.FormatOptions!).Value));

        var related = Columns["ColourId"];
        // A related value sorts as a select and can be searched only by equal or not equal.
        Assert.Equal(("select", "select", "select", ColourOptions, ColourOptions),
            (related.EditType, related.Formatter, related.SortType, related.EditOptions.Value,
                ((FormatOptions)related.FormatOptions!).Value));
        Assert.Equal(new[] { "eq", "ne" }, related.SearchOptions!.Sopt);
        // The leading ":[All]" entry gives an empty value, which clears the filter.
        Assert.Equal(":[All];" + ColourOptions, related.SearchOptions.Value);
    }

    [Fact]
    public void DatesGetTheDateEditorAndOtherValueTypesEditorsNamedByTheirUnderlyingType()
    {
        Assert.Equal("date", Columns["Created"].EditType);
        Assert.Equal("date", Columns["Removed"].EditType);
        foreach (var name in new[] { "Id", "Count" })
        {
            var options = Columns[name].EditOptions;
            // Custom editor names end with the underlying type's name, here Int32.
            Assert.Equal(("custom", "CustomDataInitInt32", "CustomValueInt32", "CustomElementInt32"),
                (Columns[name].EditType, options.DataInit, options.CustomValue, options.CustomElement));
        }
    }

    [Fact]
    public void DictionariesAndOtherClassesGetCustomEditors()
    {
        var stock = Columns["Stock"];
        var other = (EditOptionsOtherOptionsForDictionary)stock.EditOptions.OtherOptions!;
        Assert.Equal(("CustomFormatterDictionary", "CustomUnformatDictionary", "CustomDataInitDictionary"),
            (stock.Formatter, stock.Unformat, stock.EditOptions.DataInit));
        // The dictionary's keys use the enum select and its values a plain Int32; value options
        // stay null.
        Assert.Equal(("Select", "Int32", "1:Red;2:Blue", true, true),
            (other.KeyType, other.ValueType, other.KeyOptions!.EditOptions!.Value, other.CanAdd, other.CanDelete));
        Assert.Null(other.ValueOptions);

        var parent = Columns["Parent"];
        // Any other class is edited through the string functions, without a data-init function,
        // and can be neither searched nor sorted.
        Assert.Equal(("custom", null, "CustomValueString", "CustomElementString", false, false),
            (parent.EditType, parent.EditOptions.DataInit, parent.EditOptions.CustomValue,
                parent.EditOptions.CustomElement, parent.Search, parent.Sortable));
    }

    [Fact]
    public void DataTypeChangesFormatAndSearchOfInt32Only()
    {
        var stamp = Columns["Stamp"];
        // A date-time column reads "u" values, shows the time with AM or PM, searches with a
        // date-time picker and adds "bt" for between.
        Assert.Equal(("date", "u", "m/d/Y h:i:s A", "dateTimePick"),
            (stamp.Formatter, ((FormatOptions)stamp.FormatOptions!).Srcformat, ((FormatOptions)stamp.FormatOptions).NewFormat,
                stamp.SearchOptions!.DataInit));
        Assert.Contains("bt", stamp.SearchOptions.Sopt);
        var day = Columns["Day"];
        Assert.Equal(("date", "m/d/Y", "datePick"),
            (day.Formatter, ((FormatOptions)day.FormatOptions!).NewFormat, day.SearchOptions!.DataInit));

        // MaybeDay keeps the integer formatter, so the date rule did not reach it.
        Assert.Equal("integer", Columns["MaybeDay"].Formatter);

        var quiet = Columns["QuietDay"];
        // With searching turned off, the column is still shown as a date but gets no between
        // search.
        Assert.Equal(("date", false), (quiet.Formatter, quiet.Search));
        Assert.DoesNotContain("bt", quiet.SearchOptions!.Sopt);
    }

    [Fact]
    public void LinkLabelAndColumnNameComeFromTheAttributes()
    {
        var page = Columns["Page"];
        Assert.Equal(("showlink", "/items/show"), (page.Formatter, ((LinkFormatOptions)page.FormatOptions!).BaseLinkUrl));
        // The label comes from the display name, and the index keeps the property name.
        Assert.Equal(("Title", "Name"), (Columns["Name"].Label, Columns["Name"].Index));
        Assert.False(Columns.ContainsKey("NotShown"));
    }

    [Fact]
    public void PagerStaysHiddenWhileAllRowsFitOnePage()
    {
        // 50 rows fit one page of 50, so the pager stays hidden even though the model is
        // paginated.
        var model = new JqWebGridModel<Item>(Helper, "items", "/items", 1, 50, 50, null, false, true, false, false,
            false, false, true, true, true, null, null, null, true);

        Assert.Equal((false, false), (model.PgButtons, model.PgInput));
    }

    [Fact]
    public void RowKeysWiderThanTheGridsKeyLengthOrOfUnknownGridsGiveNull()
    {
        // 0x030201 is grid byte 1 with inner key 0x0302, that is 770, the Grey row.
        Assert.Equal("Grey", ((ColourRow)Helper.GetStorageItem(0x030201, 1, null)!).Name);
        // Inner key 0x040302 needs three bytes, more than the colour grid's key length, which
        // gives null.
        Assert.Null(Helper.GetStorageItem(0x04030201, 1, null));
        // Grid byte 9 is unknown, which gives null.
        Assert.Null(Helper.GetStorageItem(0x0309, 1, null));
    }

    [Fact]
    public void RelatedLookupsWithAMissingPropertyOrGridGiveEmptyResults()
    {
        Assert.Equal("", Helper.GetValueFromRelatedGrid(new RelatedGridAttribute(typeof(ColourGrid), "Missing"), 3L, out _));
        // Item is not a grid type, so the lookup gives an empty list.
        Assert.Empty(Helper.GetViewValuesFromRelatedGrid(new RelatedGridAttribute(typeof(Item), "Name"), 1));
    }
}
