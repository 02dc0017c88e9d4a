/*
 * Builds synthetic 8-bit images for the detector tests and reads results back. Gray paints each
 * spot in turn into a managed array, so later spots overwrite earlier ones, then copies the array
 * into a new Sapera image. Halcon converts such an image, Rect builds a rectangle region, and
 * Pixels copies an image out. Blobs reports each region's area and centre.
 */
using System.Linq;
using System.Runtime.InteropServices;
using DALSA.SaperaProcessing.CPro;
using HalconDotNet;

namespace NORNERIO.Algo.PDI.Tests
{
    /// <summary>Synthetic 8-bit images with square spots, and readings of the regions found.</summary>
    internal static class TestImages
    {
        /// <summary>A width x height image of gray bg with spots (row, column, height, width, gray).</summary>
        public static CProImage Gray(int nWidth, int nHeight, byte bg, params (int r, int c, int h, int w, byte v)[] aSpots)
        {
            // Pixel (r, c) sits at r * nWidth + c, so spots must lie inside the image. A column
            // past the width lands in the next row, and a position past the end throws.
            byte[] aPix = Enumerable.Repeat(bg, nWidth * nHeight).ToArray();
            foreach (var spot in aSpots)
                for (int r = spot.r; r < spot.r + spot.h; r++)
                    for (int c = spot.c; c < spot.c + spot.w; c++)
                        aPix[r * nWidth + c] = spot.v;
            CProImage img = new CProImage(nWidth, nHeight, CProData.FormatEnum.FormatUnsignedInt8);
            // The whole array goes in one block from the start of the buffer, so rows must be
            // stored back to back.
            Marshal.Copy(aPix, 0, img.GetData(), aPix.Length);
            return img;
        }

        public static HObject Halcon(int nWidth, int nHeight, byte bg, params (int r, int c, int h, int w, byte v)[] aSpots)
        {
            HObject hImg;
            Convert_Sapera_Halcon.CProImage2HalconImage(Gray(nWidth, nHeight, bg, aSpots), out hImg);
            return hImg;
        }

        /// <summary>A rectangle from (nRow0, nCol0) to (nRow1, nCol1).</summary>
        public static HObject Rect(int nRow0, int nCol0, int nRow1, int nCol1)
        {
            // There is one run per row, so rows 0 to 239 give 240 runs, each covering nCol0 to
            // nCol1 inclusive.
            int n = nRow1 - nRow0 + 1;
            HObject hRect;
            HOperatorSet.GenRegionRuns(out hRect, Enumerable.Range(nRow0, n).ToArray(),
                Enumerable.Repeat(nCol0, n).ToArray(), Enumerable.Repeat(nCol1, n).ToArray());
            return hRect;
        }

        public static byte[] Pixels(CProImage img)
        {
            byte[] aPix = new byte[img.Width * img.Height];
            Marshal.Copy(img.GetData(), aPix, 0, aPix.Length);
            return aPix;
        }

        /// <summary>Each region's area and centre, as "area@row,column" with whole-pixel centres.</summary>
        public static string[] Blobs(HObject regions)
        {
            HTuple hvArea, hvRow, hvCol;
            HOperatorSet.RegionFeatures(regions, "area", out hvArea);
            HOperatorSet.RegionFeatures(regions, "row", out hvRow);
            HOperatorSet.RegionFeatures(regions, "column", out hvCol);
            // The int cast truncates centres, so a 4 x 4 spot centred at 201.5, 151.5 reads as
            // "16@201,151".
            return Enumerable.Range(0, hvArea.Length)
                .Select(i => string.Format("{0}@{1},{2}", hvArea.LArr[i], (int)hvRow.DArr[i], (int)hvCol.DArr[i])).ToArray();
        }
    }
}
