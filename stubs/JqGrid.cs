/*
 * Stand-in for the jqGrid base library (Sellerix.JqGrid.Rcl): the grid model base, the column and its
 * option holders, the GridData attribute, the client function names, and FillOptions.
 * FillOptions' rule, by the property's type (Nullable<> by its underlying type):
 *   numbers (enums by their underlying type): right, formatter "integer" or "number", sort "int" or
 *     "float", search eq ne lt le gt ge;
 *   String: left, no formatter, sort "text", search cn eq ne bw ew;
 *   DateTime: center, formatter "date" (u to m/d/Y), sort "date", search eq ne lt le gt ge;
 *   Boolean: center, formatter "checkbox", sort "text", search eq ne;
 *   anything else (classes, collections, other structs): left, nothing else, not searchable nor sortable.
 */
using Sellerix.JqGrid.Rcl.Models;

namespace Sellerix.JqGrid.Rcl
{
    /// <summary>Names of the client functions a grid page defines.</summary>
    public enum Javascript
    {
        CustomFormatterArray, CustomDataInitArray, CustomValueArray, CustomElementArray,
        CustomFormatterString, CustomDataInitString, CustomValueString, CustomElementString,
        CustomFormatterDictionary, CustomUnformatDictionary, CustomDataInitDictionary, CustomValueDictionary,
        CustomElementDictionary
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class GridDataAttribute : Attribute
    {
        public bool Key { get; set; }
        public bool CanSearch { get; set; } = true;
        public bool CanSort { get; set; } = true;
        public bool Editable { get; set; }
        public bool Hidden { get; set; }
        public bool Menu { get; set; }
        public string? DbColumnName { get; set; }
        public string? Link { get; set; }
    }

    public static class IJqWebGridExt
    {
        private static readonly string[] Compare = { "eq", "ne", "lt", "le", "gt", "ge" };

        /// <summary>Fills the column options the property's type decides and returns its sort type.</summary>
        public static string? FillOptions(Type type, ref bool canSearch, ref bool canSort, out string? align,
            out string? formatter, out FormatOptions? formatOptions, out SearchOptions? searchOptions)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            formatOptions = null;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte or TypeCode.Byte or TypeCode.Int16 or TypeCode.UInt16 or TypeCode.Int32
                    or TypeCode.UInt32 or TypeCode.Int64 or TypeCode.UInt64:
                    (align, formatter, searchOptions) = ("right", "integer", new SearchOptions(Compare, null, null));
                    return "int";
                case TypeCode.Single or TypeCode.Double or TypeCode.Decimal:
                    (align, formatter, searchOptions) = ("right", "number", new SearchOptions(Compare, null, null));
                    return "float";
                case TypeCode.String:
                    (align, formatter) = ("left", null);
                    searchOptions = new SearchOptions(new[] { "cn", "eq", "ne", "bw", "ew" }, null, null);
                    return "text";
                case TypeCode.DateTime:
                    (align, formatter, searchOptions) = ("center", "date", new SearchOptions(Compare, null, null));
                    formatOptions = new FormatOptions { Srcformat = "u", NewFormat = "m/d/Y" };
                    return "date";
                case TypeCode.Boolean:
                    (align, formatter) = ("center", "checkbox");
                    searchOptions = new SearchOptions(new[] { "eq", "ne" }, null, null);
                    return "text";
                default:
                    (align, formatter, searchOptions) = ("left", null, null);
                    canSearch = false;
                    canSort = false;
                    return null;
            }
        }
    }
}

namespace Sellerix.JqGrid.Rcl.Models
{
    public class JqWebGridModel
    {
        public string Id { get; set; } = "";
        public string? Url { get; set; }
        public ICollection<IJqWebGridColumn> Columns { get; set; } = new List<IJqWebGridColumn>();
        public int Page { get; set; }
        public int CountOfRow { get; set; }
        public int RowPerPage { get; set; }
        public string? SortColumn { get; set; }
        public bool IsAsc { get; set; }
        public bool CanSort { get; set; }
        public bool CanAdd { get; set; }
        public bool CanEdit { get; set; }
        public bool CanBatchEdit { get; set; }
        public bool CanDel { get; set; }
        public bool CanSearch { get; set; }
        public bool CanRefresh { get; set; }
        public bool CanView { get; set; }
        public string? AddUrl { get; set; }
        public string? EditUrl { get; set; }
        public string? DeleteUrl { get; set; }
        public bool LoadOnce { get; set; }
        public bool ViewRecords { get; set; }
        public bool PgButtons { get; set; }
        public bool PgInput { get; set; }
    }

    public interface IJqWebGridColumn
    {
    }

    public record JqWebGridColumn(string Label, string Name, string Index, SearchOptions? SearchOptions, string? Align,
        object? FormatOptions, bool? Key, bool Editable, string EditType, EditOptions EditOptions, EditRules EditRules,
        bool Sortable, string? SortType, string? Formatter, bool Search, bool Menu, string? Unformat, bool Hidden)
        : IJqWebGridColumn;

    public record SearchOptions(string[] Sopt, string? Value, string? DataInit, bool ClearSearch = false,
        string? NoFilterText = null);

    public class FormatOptions
    {
        public string? Value { get; set; }
        public string? Srcformat { get; set; }
        public string? NewFormat { get; set; }
    }

    public class LinkFormatOptions(string baseLinkUrl, string? idName) : FormatOptions
    {
        public string BaseLinkUrl { get; } = baseLinkUrl;
        public string? IdName { get; } = idName;
    }

    public class EditRules
    {
        public bool Required { get; set; }
    }

    public class EditOptions
    {
        public object? Value { get; set; }
        public string? DataInit { get; set; }
        public string? CustomValue { get; set; }
        public string? CustomElement { get; set; }
        public object? OtherOptions { get; set; }
    }

    public class JqWebGridColumnSimpleOptions
    {
        public FormatOptions? FormatOptions { get; set; }
        public EditOptions? EditOptions { get; set; }
    }

    public class EditOptionsOtherOptionsForArrray
    {
        public bool CanAdd { get; set; }
        public bool CanDelete { get; set; }
        public string? Separator { get; set; }
        public string? InnerType { get; set; }
        public JqWebGridColumnSimpleOptions? InnerTypeOptions { get; set; }
    }

    public class EditOptionsOtherOptionsForDictionary
    {
        public string? KeyType { get; set; }
        public string? ValueType { get; set; }
        public string? Separator { get; set; }
        public JqWebGridColumnSimpleOptions? KeyOptions { get; set; }
        public JqWebGridColumnSimpleOptions? ValueOptions { get; set; }
        public bool CanAdd { get; set; }
        public bool CanDelete { get; set; }
    }
}
