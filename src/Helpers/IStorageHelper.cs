/*
 * Supplies the byte-keyed table of types that grid lookups resolve against.
 */
using Sellerix.Storage.Items;
using Sellerix.Storage.Items.Grids;

namespace Sellerix.Storage.Web.JqGrid.Rcl.Helpers;

public interface IStorageHelper
{
    Dictionary<byte, Type> GetGsiDictionary();
}
