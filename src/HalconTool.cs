using System.Collections.Generic;
using HalconDotNet;

namespace NORNERIO.Algo
{
    public class HalconTool
    {
        /// <summary>
        /// One entry per run of the region: its row, its first column and its length.
        /// </summary>
        public static void HRegion2RunsList(HObject region, out List<int> rows, out List<int> cols, out List<int> runs)
        {
            HTuple hvRows, hvBegin, hvEnd;
            HOperatorSet.GetRegionRuns(region, out hvRows, out hvBegin, out hvEnd);
            rows = new List<int>(hvRows.ToIArr());
            cols = new List<int>(hvBegin.ToIArr());
            runs = new List<int>(((hvEnd - hvBegin) + 1).ToIArr());
        }
    }
}
