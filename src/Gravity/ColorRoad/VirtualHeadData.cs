/*
 * Carries a list of head icon indices, empty until filled.
 */
using System.Collections.Generic;

namespace Gravity.ColorRoad
{
    public class VirtualHeadData
    {
        public List<int> headIconsIndex = new List<int>();
    }
}
