/*
 * Fetches a grid by byte key and optional version, and renders a related grid's rows as display
 * strings keyed by row key.
 */
using Sellerix.Storage.Attributes;
using Sellerix.Storage.Items.Grids;

namespace Sellerix.Storage.Web.JqGrid.Rcl.Helpers;

public interface IStorageInstanceHelper
{
    GridStorageItem? TryGetGridStorageItem(byte key, int? version = null);
    Dictionary<string, string> GetViewValuesFromRelatedGrid(RelatedGridAttribute relatedGridAttribute, int? version = null, bool isDetailed = true);
}
