/*
 * Custom field manager for points of interest, passing the fixed string "poi" to its base class.
 */
using WelmeRel.CustomFields;

namespace WelmeRel.PointsOfInterest
{
    public class POICustomFieldManager : CustomFieldManager
    {
        #region Constructors

        public POICustomFieldManager(int iApplicationId)
            : base(iApplicationId, "poi")
        {
        }

        #endregion
    }
}
