/*
 * Resolves storage keys to grid objects and renders grid rows as display text. A byte-keyed type
 * table, read once from IStorageHelper, lets a key's low byte pick the grid type, and any
 * remaining bytes give an inner key. Rendering runs from GetViewValuesFromRelatedGrid through the
 * GRSIToViewString overloads to GRSIPropertyToViewString. For columns marked with
 * RelatedGridAttribute, that method calls GetRowFromRelatedGrid and renders the referenced row in
 * turn, so relations nest into one string. Lookup and rendering failures are logged and become
 * null or empty results instead of being thrown.
 */
using System.Collections;
using System.Reflection;
using Sellerix.ByteParser.DataTypes;
using Sellerix.ByteParser;
using Sellerix.Extensions;
using Sellerix.Logger;
using Sellerix.Storage.Attributes;
using Sellerix.Storage.Items;
using Sellerix.Storage.Items.Grids;

namespace Sellerix.Storage.Web.JqGrid.Rcl.Helpers;

public class StorageInstanceHelper : IStorageInstanceHelper
{
    /// <summary>
    /// Maps a byte key to a grid type; it is filled in the constructor and only read afterwards.
    /// </summary>
    private readonly Dictionary<byte, Type> _gsiDictionary;
    public StorageInstanceHelper(IStorageHelper storageHelper)
    {
        _gsiDictionary = storageHelper.GetGsiDictionary();
    }
    public GridStorageItem? TryGetGridStorageItem(byte key, int? version = null)
    {
        // Unknown keys give null, so Storage.GetGrid is only called for registered types.
        if (_gsiDictionary.TryGetValue(key, out var gridType))
        {
            return Storage.GetGrid(gridType, version);
        }

        return null;
    }
    public BaseStorageItem? GetStorageItem(long key, int version, byte[]? bytes)
    {
        // A key equal to its own low byte (0 to 255) names a whole grid rather than a row. Version
        // 0 builds a fresh grid from the supplied bytes, and any other version loads the stored
        // grid at that version.
        if (key == (byte)key)
        {
            if (version == 0)
            {
                return CreateStorageItemAndInit(key, version, bytes);
            }
            else
            {
                return TryGetGridStorageItem((byte)key, version);
            }
        }
        // Otherwise the low byte picks the grid type and the upper bytes form the inner key.
        if (_gsiDictionary.TryGetValue((byte)key, out var grid))
        {
            // This throwaway instance exists only to read InnerGridPrimaryKeyLength, ValueType and
            // the inner-key conversion.
            var gridItem = (GridStorageItem)Activator.CreateInstance(grid)!;
            // Accepts the key only if it fits in one type byte plus InnerGridPrimaryKeyLength key
            // bytes. For example, with length 2, key 0x030205 shifts right 16 then 8 to 0, so grid
            // 0x05 with inner key 0x0302 is used, while 0x01030205 leaves 1 and gives null. The
            // shift is split because C# masks a 64-bit shift count, so for length 7 a single shift
            // by 64 would not shift at all.
            if ((ulong)key >> 8 * gridItem.InnerGridPrimaryKeyLength >> 8 == 0)
            {
                var innerKey = gridItem.GetInnerStorageKey(key >> 8);

                return Storage.Get(innerKey, gridItem.ValueType, version);
            }
        }
        return null;
    }
    
    private GridStorageItem? CreateStorageItemAndInit(long key, int version, byte[]? bytes)
    {
        if (_gsiDictionary.TryGetValue((byte)key, out var gridType))
        {
            var gridItem = (GridStorageItem)Activator.CreateInstance(gridType)!;
            // The grid is filled from the caller's bytes instead of from storage, which is why
            // only the version 0 path comes here.
            gridItem.Init(new (key), bytes, version);
            return gridItem;
        }
        return null;
    }
    public object GetValueFromRelatedGrid(RelatedGridAttribute relatedGridAttribute, object value, out object? gridKey)
    {
        object result = null!;
        gridKey = null;
        try
        {
            var grid = Storage.GetGrid(relatedGridAttribute.StorageGrid);
            gridKey = grid.GridKey;
            // Linear scan comparing inner keys as Int64, so a value of any integer type can match.
            // When no row matches, FirstOrDefault yields a default pair whose Value is null, and
            // the result is an empty string.
            if (grid.BaseValues
                .FirstOrDefault(x => Convert.ToInt64(x.Key.GetInnerKey) == Convert.ToInt64(value))
                .Value is { } row)
            {
                // A missing display property or a null property value also yields an empty string.
                result = row.GetType().GetProperty(relatedGridAttribute.DisplayProperty)?.GetValue(row, null) ?? "";
            }
            else
            {
                result = "";
            }
        }
        catch (Exception ex)
        {
            // On failure the result stays null, and gridKey keeps whatever was set before the
            // exception.
            Log.Error(ex);
        }

        return result;
    }
    public GridRowStorageItem? GetRowFromRelatedGrid(RelatedGridAttribute relatedGridAttribute, object innerKey)
    {
        try
        {
            var grid = Storage.GetGrid(relatedGridAttribute.StorageGrid);

            // The inner key is converted to Int64 first, so a value Convert cannot turn into a
            // number is logged and gives null.
            return grid.Get(Convert.ToInt64(innerKey));
        }
        catch (Exception ex)
        {
            Log.Error(ex);
        }

        return null;
    }
    
    public Dictionary<string, string> GetViewValuesFromRelatedGrid(RelatedGridAttribute relatedGridAttribute, int? version = null, bool isDetailed = true)
    {
        return GetViewValuesFromRelatedGrid(relatedGridAttribute.StorageGrid, version, relatedGridAttribute.DisplayProperty, isDetailed);
    }
    private Dictionary<string, string> GetViewValuesFromRelatedGrid(Type storageGrid, int? version, string displayPropertyName, bool isDetailed)
    {
        try
        {
            var grid = Storage.GetGrid(storageGrid, version);
            var publicProperties = grid.ValueType.GetProperties(BindingFlags.Instance | BindingFlags.Public);


            // Sorted by DataAttribute Index so that position i lines up with the row's Data,
            // Descriptions and BaseDataTypes at i.
            var orderedProperties = grid.ValueType.GetCachedProperties<DataAttribute>(
                list => list.OrderBy(x => x.AttributeT.Index).ToList());
            
            var ret = new Dictionary<string, string>(grid.Count);

            // If the display property exists and BaseLibrary knows its type, each row is shown by
            // that one property; otherwise every row falls through to the all-columns rendering
            // below.
            var i = Array.FindIndex(publicProperties, x => x.Name == displayPropertyName);
            if (i > -1)
            {
                var prop = publicProperties[i];
                if (BaseLibrary.GetValue(prop.PropertyType) is { } baseDataType)
                {
                    foreach (var (key, row) in grid.BaseValues)
                    {
                        var retVal = GRSIPropertyToViewString(prop, prop.Name, baseDataType, prop.GetValue(row), isDetailed);
                        // Keys are the inner row keys as strings. Two rows with equal key strings
                        // make Add throw, and the catch turns that into an empty dictionary.
                        ret.Add(key.GetInnerKey.ToString()!, retVal);
                    }

                    return ret;
                }
            }
            foreach (var (key, row) in grid.BaseValues)
            {
                var retVal = GRSIToViewString(row, orderedProperties);
                ret.Add(key.GetInnerKey.ToString()!, retVal);
            }

            return ret;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return new Dictionary<string, string>();
        }
    }
    private string GRSIToViewString(GridRowStorageItem gridRowStorageItem, CachedProperty<DataAttribute>[] dataProperties)
    {
        // Each data column becomes "description (value)", and columns are joined by " | ", for
        // example "Size (10) | Color (Red)".
        var values = new string[gridRowStorageItem.Data.Length];
        for (var index = 0; index < gridRowStorageItem.Data.Length; index++)
        {
            values[index] = GRSIPropertyToViewString(index, gridRowStorageItem, dataProperties);
        }
        return String.Join(" | ", values);
    }
    /// <summary>
    /// Used for related rows: it prefers the named display property and otherwise renders every
    /// column like the two-argument overload.
    /// </summary>
    private string GRSIToViewString(GridRowStorageItem gridRowStorageItem, CachedProperty<DataAttribute>[] dataProperties, PropertyInfo[] publicProperties, string displayPropertyName)
    {
        if (publicProperties != null)
        {
            var i = Array.FindIndex(publicProperties, x => x.Name == displayPropertyName);
            if (i > -1)
            {
                var prop = publicProperties[i];
                if (BaseLibrary.GetValue(prop.PropertyType) is { } baseDataType)
                {
                    return GRSIPropertyToViewString(prop, prop.Name, baseDataType, prop.GetValue(gridRowStorageItem));
                }
            }
        }

        var values = new string[gridRowStorageItem.Data.Length];
        for (var index = 0; index < gridRowStorageItem.Data.Length; index++)
        {
            values[index] = GRSIPropertyToViewString(index, gridRowStorageItem, dataProperties);
        }
        return String.Join(" | ", values);
    }
    private string GRSIPropertyToViewString(int index, BaseStorageItem gridRowStorageItem, CachedProperty<DataAttribute>[] properties)
    {
        // Requires properties to be at least as long as Data and in the same order. The row's own
        // descriptions and data types are used, not the property names.
        return GRSIPropertyToViewString(properties[index].PropertyInfo, gridRowStorageItem.Descriptions[index], gridRowStorageItem.BaseDataTypes[index], gridRowStorageItem.Data[index]);
    }
    private string GRSIPropertyToViewString(MemberInfo property, string description, BaseDataType baseDataType, object data, bool isDetailed = true)
    {
        // A column marked with RelatedGridAttribute gets the referenced row appended after " - ".
        // That row is rendered through GRSIToViewString, which may itself follow further
        // relations.
        var relatedAttr = property.GetCustomAttribute<RelatedGridAttribute>();
        string addStr;
        if (relatedAttr is null)
        {
            addStr = "";
        }
        else
        {
            var relatedRow = GetRowFromRelatedGrid(relatedAttr, data);
            if (relatedRow is not null)
            {
                var publicProperties = relatedRow.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                var properties = relatedRow.GetType().GetCachedProperties<DataAttribute>(
                    list => list.OrderBy(x => x.AttributeT.Index).ToList());

                addStr = " - " + GRSIToViewString(relatedRow, properties, publicProperties, relatedAttr.DisplayProperty);
            }
            else
            {
                addStr = "";
            }
        }
        // The detailed form wraps the value, for example "Size (10 - Large)"; the short form is
        // the bare value string.
        return isDetailed ? $"{description} ({baseDataType.ToViewString(data)}{addStr})" : baseDataType.ToViewString(data);
    }
    public Dictionary<object, object> CastDictionary(IDictionary dictionary)
    {
        // Copies a non-generic dictionary into a typed one by reading each key's value, keeping
        // the same key objects.
        return dictionary.Keys.Cast<object>()
            .Select(ii => new DictionaryEntry(ii, dictionary[ii]))
            .ToDictionary(entry => entry.Key, entry => entry.Value);
    }
}
