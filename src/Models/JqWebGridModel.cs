/*
 * Turns the public properties of T into grid column definitions and combines them with paging,
 * sorting and permission settings. The main constructor stores the storage helper first because
 * Convert, called right after it, uses the helper to fetch lookup values for properties marked
 * with a related-grid attribute. Convert reads each property's attributes and skips properties
 * without a GridDataAttribute. It picks an editor and formatter by property type, then lets a
 * DataType annotation on Int32 properties and a non-empty link override the formatter. The shorter
 * constructor yields an unpaginated grid that loads every row at once.
 */
#region

using Sellerix.Storage.Attributes;
using Sellerix.Storage.Web.JqGrid.Rcl.Helpers;
using Sellerix.Extensions.Extensions;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using Sellerix.JqGrid.Rcl;
using Sellerix.JqGrid.Rcl.Models;
using Sellerix.Types.Structs;

#endregion

namespace Sellerix.Storage.Web.JqGrid.Rcl.Models;

public class JqWebGridModel<T> : JqWebGridModel
{
    /// <summary>
    /// Used only by Convert to read lookup values for related-grid columns, so it must be assigned
    /// before Columns is built.
    /// </summary>
    private readonly IStorageInstanceHelper _storageInstanceHelper;

    /// <summary>
    /// Starts on page 1 with one page as large as the row count and isPaginated false, so the whole
    /// set loads in one request and the pager controls are off.
    /// </summary>
    public JqWebGridModel(IStorageInstanceHelper storageInstanceHelper, string id, string url, int countOfRow,
        string? sortColumn = null, bool isAsc = false, bool canSort = true,
        bool canAdd = false, bool canEdit = false,
        bool canBatchEdit = false, bool canDelete = false, bool canSearch = true, bool canRefresh = true,
        bool canView = true,
        string? addUrl = null, string? editUrl = null, string? deleteUrl = null) : this(storageInstanceHelper, id, url,
        1, countOfRow, countOfRow, sortColumn, isAsc, canSort, canAdd, canEdit, canBatchEdit, canDelete, canSearch,
        canRefresh, canView, addUrl, editUrl, deleteUrl, false)
    {
    }

    /// <summary>
    /// The page count settings and the isPaginated flag together decide the loading mode and pager
    /// visibility chosen at the end of this constructor.
    /// </summary>
    public JqWebGridModel(IStorageInstanceHelper storageInstanceHelper, string id, string url, int page, int countOfRow,
        int rowPerPage,
        string? sortColumn, bool isAsc,
        bool canSort, bool canAdd, bool canEdit, bool canBatchEdit, bool canDelete, bool canSearch, bool canRefresh,
        bool canView, string? addUrl,
        string? editUrl, string? deleteUrl, bool isPaginated)
    {
        _storageInstanceHelper = storageInstanceHelper;

        Id = id;
        Page = page;
        // Runs after _storageInstanceHelper is assigned because Convert reads it; building Columns
        // earlier would reach a related-grid lookup with no helper set.
        Columns = Convert();

        Url = url;
        SortColumn = sortColumn;
        CanSort = canSort;
        IsAsc = isAsc;
        CountOfRow = countOfRow;
        RowPerPage = rowPerPage;

        CanAdd = canAdd;
        CanEdit = canEdit;
        CanBatchEdit = canBatchEdit;
        CanDel = canDelete;
        CanSearch = canSearch;
        CanRefresh = canRefresh;
        CanView = canView;

        AddUrl = addUrl;
        EditUrl = editUrl;
        DeleteUrl = deleteUrl;

        if (isPaginated)
        {
            LoadOnce = false;
            ViewRecords = true;

            // Pager controls appear only when the rows need more than one page: 40 rows at 50 per
            // page hide them, 120 rows at 50 per page show them.
            if (countOfRow <= rowPerPage)
            {
                PgButtons = false;
                PgInput = false;
            }
            else
            {
                PgButtons = true;
                PgInput = true;
            }

        }
        else
        {
            // jqGrid loads all rows in one request and pages in the browser, so the record count
            // and pager controls stay hidden.
            LoadOnce = true;
            ViewRecords = false;
            PgButtons = false;
            PgInput = false;
        }
    }

    /// <summary>
    /// Builds one column per public property that carries a GridDataAttribute. Each column starts
    /// searchable, sortable, not editable, visible and without a menu, and uses the property name
    /// for display, model and database names until attributes replace them.
    /// </summary>
    private ICollection<IJqWebGridColumn> Convert()
    {
        var tClass = typeof(T);
        var columns = new List<IJqWebGridColumn>();

        foreach (var prop in tClass.GetProperties())
        {
            var name = prop.Name;
            var modelName = prop.Name;
            var dbColumnName = prop.Name;
            bool? key = null;
            GridDataAttribute? gridData = null;
            var canSearch = true;
            var canSort = true;
            var editable = false;
            var hidden = false;
            var menu = false;

            // Passing true includes attributes inherited from base class members.
            var attrs = prop.GetCustomAttributes(true);

            bool useGridAttribute = false;
            RelatedGridAttribute? relGrid = null;
            DataTypeAttribute? dataType = null;
            // DisplayAttribute and GridDataAttribute values are applied each time one is seen,
            // while the related-grid and data-type attributes keep the first instance found.
            foreach (var attr in attrs)
            {
                if (attr is DisplayAttribute disp)
                {
                    modelName = disp.Name;
                }
                if (attr is GridDataAttribute gridAttr)
                {
                    gridData = gridAttr;
                    key = gridAttr.Key;
                    canSearch = gridAttr.CanSearch;
                    canSort = gridAttr.CanSort;
                    editable = gridAttr.Editable;
                    hidden = gridAttr.Hidden;
                    menu = gridAttr.Menu;
                    // An empty or missing database column name keeps the property name.
                    if (!string.IsNullOrEmpty(gridAttr.DbColumnName))
                    {
                        dbColumnName = gridAttr.DbColumnName;
                    }
                    useGridAttribute = true;
                }
                if (relGrid == null)
                    // ReSharper disable once MergeCastWithTypeCheck
                    relGrid = attr as RelatedGridAttribute;
                // ReSharper disable once MergeCastWithTypeCheck
                if (dataType == null)
                    dataType = attr as DataTypeAttribute;
            }

            if (useGridAttribute)
            {
                var propType = prop.PropertyType;
                // FillOptions sets alignment, formatter, format options and search options from
                // the type, may change canSearch and canSort through the ref arguments, and
                // returns the sort formatter; the branches below can replace any of these.
                var sortFormatter = IJqWebGridExt.FillOptions(propType, ref canSearch, ref canSort, out var align,
                    out var formatter, out var formatOptions, out var customSearchOptions);
                // Every column gets a required edit rule, whatever its type.
                var editRules = new EditRules
                {
                    Required = true
                };
                var editOptions = new EditOptions();
                string? unformatter = null;
                string edittype;

                // Arrays and List<T> are edited as a list of items separated by newlines, and
                // items can be added and removed.
                if (propType.IsArray || propType is { IsGenericType: true } && propType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    edittype = "custom";
                    formatter = nameof(Javascript.CustomFormatterArray);
                    
                    editOptions.DataInit = nameof(Javascript.CustomDataInitArray);
                    editOptions.CustomValue = nameof(Javascript.CustomValueArray);
                    editOptions.CustomElement = nameof(Javascript.CustomElementArray);

                    var other = new EditOptionsOtherOptionsForArrray
                    {
                        CanAdd = true,
                        CanDelete = true,
                        Separator = "\n"
                    };

                    if (relGrid == null)
                    {
                        // Without a lookup, the item type name goes to the client, so int[] gives
                        // Int32; String is used when no element type is found.
                        other.InnerType = (propType.IsArray ? propType.GetElementType() : propType.GetGenericArguments()[0])?.Name ?? "String";
                    }
                    else
                    {
                        var relatedValues = _storageInstanceHelper
                            .GetViewValuesFromRelatedGrid(relGrid);
                        List<string> pairs = new();
                        foreach (var pair in relatedValues)
                        {
                            // Each lookup entry becomes value:label with the key repeated in the
                            // label, so key 3 and value Red give 3:3 - Red; entries are then
                            // joined with semicolons, the form jqGrid select options use.
                            pairs.Add($"{pair.Key}:{pair.Key} - {pair.Value}");
                        }

                        other.InnerType = "Select";
                        var valueOptions = string.Join(";", pairs);
                        other.InnerTypeOptions = new JqWebGridColumnSimpleOptions()
                        {
                            FormatOptions = new FormatOptions
                            {
                                Value = valueOptions
                            },
                            EditOptions = new EditOptions
                            {
                                Value = valueOptions
                            }
                        };
                    }

                    editOptions.OtherOptions = other;
                }
                else if (propType is { IsGenericType: true } && propType.GetGenericTypeDefinition() == typeof(Vector2<>))
                {
                    // Vector2<> values use the string editor functions with the same add, delete
                    // and newline list settings as arrays.
                    edittype = "custom";
                    formatter = nameof(Javascript.CustomFormatterString);

                    editOptions.DataInit = nameof(Javascript.CustomDataInitString);
                    editOptions.CustomValue = nameof(Javascript.CustomValueString);
                    editOptions.CustomElement = nameof(Javascript.CustomElementString);

                    var other = new EditOptionsOtherOptionsForArrray
                    {
                        CanAdd = true,
                        CanDelete = true,
                        Separator = "\n",
                        InnerType = propType.GetGenericArguments()[0].Name
                    };

                    editOptions.OtherOptions = other;
                }
                else if (propType.IsEnum)
                {
                    // The same option string drives both the edit dropdown and the select
                    // formatter, so stored values display as their labels.
                    edittype = "select";
                    editOptions.Value = propType.GetSelectOptions();
                    formatter = "select";
                    formatOptions = new FormatOptions
                    {
                      Value  = editOptions.Value?.ToString()
                    };
                }
                else if (propType.IsValueType)
                {
                    
                    
                    if (relGrid == null)
                    {
                        // Both DateTime and DateTime? use the built-in date editor.
                        if (propType == typeof(DateTime) || propType == typeof(DateTime?))
                        {
                            edittype = "date";
                        }
                        else
                        {
                            edittype = "custom";
                            // Client function names are built from the underlying type name, so
                            // int and int? both map to CustomDataInitInt32, CustomValueInt32 and
                            // CustomElementInt32.
                            var trueType = Nullable.GetUnderlyingType(propType);
                            var type = trueType != null ? trueType.Name : propType.Name;

                            editOptions.DataInit = "CustomDataInit" + type;
                            editOptions.CustomValue = "CustomValue" + type;
                            editOptions.CustomElement = "CustomElement" + type;
                        }
                    }
                    else
                    {
                        // A value type tied to a related grid becomes a dropdown of the related
                        // records instead of a typed editor.
                        edittype = "select";
                        var relatedValues = _storageInstanceHelper
                            .GetViewValuesFromRelatedGrid(relGrid);
                        List<string> pairs = new();
                        foreach (var pair in relatedValues)
                        {
                            pairs.Add($"{pair.Key}:{pair.Key} - {pair.Value}");
                        }

                        editOptions.Value = string.Join(";", pairs);
                        formatter = "select";
                        formatOptions = new FormatOptions
                        {
                            Value = editOptions.Value?.ToString(),
                        };
                        sortFormatter = "select";

                        // Lookup columns search only by equality or inequality, and the search
                        // dropdown starts with an empty value labelled [All], giving for example
                        // :[All];3:3 - Red.
                        var options = new[] { "eq", "ne" };
                        customSearchOptions = new SearchOptions(options
                            , $":[All];{editOptions.Value}", null, true, "[All]");
                    }
                }
                else if (propType is { IsGenericType: true }
                         && propType.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    // The formatter and unformatter pair lets the grid turn displayed text back
                    // into a dictionary value when a row is edited.
                    edittype = "custom";
                    formatter = nameof(Javascript.CustomFormatterDictionary);
                    unformatter = nameof(Javascript.CustomUnformatDictionary);

                    editOptions.DataInit = nameof(Javascript.CustomDataInitDictionary);
                    editOptions.CustomValue = nameof(Javascript.CustomValueDictionary);
                    editOptions.CustomElement = nameof(Javascript.CustomElementDictionary);

                    var types = propType.GetGenericArguments();
                    var other = new EditOptionsOtherOptionsForDictionary()
                    {
                        KeyType = types[0]?.Name ?? "String",
                        ValueType = types[1]?.Name ?? "String",
                        Separator = "\n",
                    };
                    // An enum key or value type switches that side to a select, with the enum's
                    // options used for both editing and display.
                    if (types[0]?.IsEnum ?? false)
                    {
                        other.KeyType = "Select";
                        var opt = types[0].GetSelectOptions();
                        other.KeyOptions = new JqWebGridColumnSimpleOptions
                        {
                            EditOptions = new EditOptions
                            {
                                Value = opt
                            },
                            FormatOptions = new FormatOptions
                            {
                                Value = opt
                            }
                        };
                    }

                    if (types[1]?.IsEnum ?? false)
                    {
                        other.ValueType = "Select";
                        var opt = types[1].GetSelectOptions();
                        other.ValueOptions = new JqWebGridColumnSimpleOptions
                        {
                            EditOptions = new EditOptions
                            {
                                Value = opt
                            },
                            FormatOptions = new FormatOptions
                            {
                                Value = opt
                            }
                        };
                    }
                    
                    // Entries can be added and removed in the editor.
                    other.CanAdd = true;
                    other.CanDelete = true;
                    editOptions.OtherOptions = other;
                }
                else
                {
                    // structures and classes
                    edittype = "custom";
                    // No DataInit is set here, and the formatter stays whatever FillOptions
                    // returned.
                    editOptions.CustomValue = nameof(Javascript.CustomValueString);
                    editOptions.CustomElement = nameof(Javascript.CustomElementString);
                }


                // The DataType annotation only changes formatting on Int32 properties. Enums
                // backed by int also match, because GetTypeCode reports an enum's underlying type,
                // but int? does not, since its type code is Object.
                if (dataType != null && Type.GetTypeCode(propType) == TypeCode.Int32)
                {
                    string[]? searchOptions = null;
                    string? searchDataInit = null;
                    // DateTime shows date and 12-hour time, Date shows the day only, and both read
                    // the u source format; any other DataType leaves the formatter and search
                    // options from above unchanged.
                    switch (dataType.DataType)
                    {
                        case DataType.DateTime:
                            formatter = "date";
                            formatOptions = new FormatOptions
                            {
                                Srcformat = "u",
                                NewFormat = "m/d/Y h:i:s A"
                            };
                            if (canSearch)
                            {
                                searchOptions = new[] { "eq", "ne", "le", "lt", "gt", "ge", "bt" };
                            }

                            searchDataInit = "dateTimePick";
                            break;
                        case DataType.Date:
                            formatter = "date";
                            formatOptions = new FormatOptions
                            {
                                Srcformat = "u",
                                NewFormat = "m/d/Y"
                            };
                            if (canSearch)
                            {
                                searchOptions = new[] { "eq", "ne", "le", "lt", "gt", "ge", "bt" };
                            }
                            searchDataInit = "datePick";
                            break;
                    }

                    // Search options are replaced only when searching is enabled; with canSearch
                    // false the earlier options stay.
                    if (searchOptions != null)
                    {
                        customSearchOptions = new SearchOptions(searchOptions
                            , null, searchDataInit);
                    }
                }

                // A non-empty link wins over every formatter chosen above and renders the cell as
                // a link.
                if (gridData is { Link.Length: > 0 })
                {
                    formatter = "showlink";
                    formatOptions = new LinkFormatOptions(gridData.Link, null);
                }

                // Columns follow the order returned by GetProperties, and only properties marked
                // with GridDataAttribute reach this point.
                columns.Add(new JqWebGridColumn(modelName!, name, dbColumnName, customSearchOptions, align, formatOptions,
                    key, editable, edittype, editOptions, editRules, canSort, sortFormatter, formatter, canSearch,
                    menu, unformatter, hidden)
                );
            }
        }

        // Returns an empty list when T has no GridDataAttribute properties.
        return columns;
    }

}
