/*
 * Holds two grid models to be shown together on one page; both are set through the constructor and
 * can be replaced afterwards.
 */
using Sellerix.JqGrid.Rcl.Models;

namespace Sellerix.Storage.Web.JqGrid.Rcl.Models
{
    public class JqWebGridGroupModel
    {
        public JqWebGridModel FirstWebGridModel { get; set; }
        public JqWebGridModel SecondQuestWebGridModel { get; set; }
        
        
        public JqWebGridGroupModel(JqWebGridModel firstWebGridModel, JqWebGridModel secondQuestWebGridModel)
        {
            FirstWebGridModel = firstWebGridModel;
            SecondQuestWebGridModel = secondQuestWebGridModel;
        }
        
        
    }
}
