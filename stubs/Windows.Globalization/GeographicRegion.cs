/*
 * Stand-in for the Windows Runtime GeographicRegion, which is not available outside Windows. It
 * hands on to .NET's current region.
 */
using System.Globalization;

namespace Windows.Globalization
{
    public class GeographicRegion
    {
        public string CodeTwoLetter
        {
            get
            {
                return RegionInfo.CurrentRegion.TwoLetterISORegionName;
            }
        }
    }
}
