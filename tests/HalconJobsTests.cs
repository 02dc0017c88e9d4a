/*
 * Runs PDIAlgTool's HALCON-based steps on synthetic 300 x 300 gray images from TestImages. The
 * steps cover masks built from a cut ellipse or from per-row spans, local-threshold and
 * opening/closing defect search, large-patch detection, particle detection, and the pairing of
 * overlapping regions. Each image is given as a background gray plus rectangles of row, column,
 * height, width and gray. The expected Blobs strings match area@row,column, with the centre cut to
 * a whole number: a 3 x 3 spot at (100, 100) gives 9@101,101. Other results are compared as run
 * lists through Runs.
 */
using System.Linq;
using HalconDotNet;
using Xunit;
using static NORNERIO.Algo.PDI.Tests.TestImages;

namespace NORNERIO.Algo.PDI.Tests
{
    public class HalconJobsTests
    {
        /// <summary>
        /// Corners (0, 0) and (299, 299) cover each whole test image.
        /// </summary>
        private static readonly HObject FullMask = Rect(0, 0, 299, 299);

        /// <summary>
        /// A new object is built on each call, so a test that changes one field, such as
        /// DarkMinArea, does not affect the others.
        /// </summary>
        private static ParamAlgMicro LatParams()
        {
            return new ParamAlgMicro
            {
                LATLightNSize = 31, LATDarkNSize = 31, LATLightThrF = 30, LATDarkThrF = 30,
                LightMinArea = 1, LightMaxArea = 1000, DarkMinArea = 1, DarkMaxArea = 1000,
                GLATLightScaleFactor = 1, GLATDarkScaleFactor = 1,
            };
        }

        /// <summary>
        /// The three arrays hold the row, the first column and the last column of each run, so a
        /// single Assert.Equal checks a region's whole run list.
        /// </summary>
        private static long[][] Runs(HObject region)
        {
            HTuple hvRows, hvBegin, hvEnd;
            HOperatorSet.GetRegionRuns(region, out hvRows, out hvBegin, out hvEnd);
            return new[] { hvRows.LArr, hvBegin.LArr, hvEnd.LArr };
        }

        [Fact]
        public void GenHalconMask_CutsTheFlatOffTheEllipseWhereTheAngleTurnsIt()
        {
            HObject hEllipse, hTop, hLeft;
            HTuple hvFullArea, hvArea;
            // The full ellipse spans rows 150 ± 80 (70 to 230) and columns 150 ± 120 (30 to 270).
            // At angle 0 the top rows are expected to be cut off, so the first row is 72 to 80 and
            // a little area is lost. At angle 90 the left columns are cut off instead, so the
            // first column is 35 to 45.
            HOperatorSet.GenEllipse(out hEllipse, 150, 150, 0, 120, 80);
            HOperatorSet.RegionFeatures(hEllipse, "area", out hvFullArea);

            PDIAlgTool.GenHalconMask(out hTop, 150, 150, 120, 80, 0, 60);
            PDIAlgTool.GenHalconMask(out hLeft, 150, 150, 120, 80, 90, 60);

            long[][] aTop = Runs(hTop), aLeft = Runs(hLeft);
            HOperatorSet.RegionFeatures(hTop, "area", out hvArea);
            Assert.InRange(hvArea.L, hvFullArea.L - 400, hvFullArea.L - 50);
            Assert.InRange(aTop[0].Min(), 72, 80);
            Assert.Equal(new long[] { 230, 30, 270 }, new[] { aTop[0].Max(), aTop[1].Min(), aTop[2].Max() });
            Assert.InRange(aLeft[1].Min(), 35, 45);
            Assert.Equal(new long[] { 70, 230, 270 }, new[] { aLeft[0].Min(), aLeft[0].Max(), aLeft[2].Max() });
        }

        [Fact]
        public void GenRegionRens_SpansEachRowFromX1ToX2()
        {
            HObject hRegion;

            // Each MaskItem is one row, and the negative X1 of row 0 is expected to be clipped to
            // column 0.
            PDIAlgTool.GenRegionRens(new[] { new MaskItem { X1 = -5, X2 = 10 }, new MaskItem { X1 = 3, X2 = 7 } }, out hRegion);

            Assert.Equal(new[] { new long[] { 0, 1 }, new long[] { 0, 3 }, new long[] { 10, 7 } }, Runs(hRegion));
        }

        [Fact]
        public void InspectByMicroLAT_FindsTinyBrightSpotsInsideTheMask()
        {
            ParamAlgMicro paramMicro = new ParamAlgMicro { LATLightNSize = 31, LATDarkThrF = 30, LATLightThrF = 200 };
            HObject hImage = Halcon(300, 300, 100, (100, 100, 2, 2, 200), (150, 150, 1, 1, 160), (200, 200, 3, 3, 220),
                (50, 199, 2, 2, 200), (250, 60, 1, 1, 250));
            HObject hMask = Rect(0, 0, 299, 199), hSpots, hNone;

            // The mask keeps columns 0 to 199 only.
            PDIAlgTool.InspectByMicroLAT(hImage, hMask, paramMicro, out hSpots);
            PDIAlgTool.InspectByMicroLAT(Halcon(300, 300, 100), hMask, paramMicro, out hNone);

            // The 1-pixel spot is too faint, the 3x3 one too large, the one at column 199 half outside.
            Assert.Equal(new[] { "4@100,100", "1@250,60" }, Blobs(hSpots));
            Assert.Empty(Blobs(hNone));
        }

        [Fact]
        public void InspectByLATHalcon_FindsLightAndDarkDefectsInTheMask()
        {
            HObject hImage = Halcon(300, 300, 100, (100, 100, 3, 3, 200), (200, 180, 4, 4, 20), (20, 250, 3, 3, 200));
            HObject hLight, hDark, hDelta;

            // The bright spot at column 250 lies right of the mask's last column, 239, so it is
            // not expected in either result.
            PDIAlgTool.InspectByLATHalcon(hImage, Rect(0, 0, 299, 239), LatParams(), out hLight, out hDark, out hDelta);

            Assert.Equal(new[] { "9@101,101" }, Blobs(hLight));
            Assert.Equal(new[] { "16@201,181" }, Blobs(hDark));
        }

        [Fact]
        public void InspectByLATHalcon_ClosesAndFiltersByValidAreaRanges()
        {
            HObject hImage = Halcon(300, 300, 100, (100, 100, 3, 3, 200), (100, 105, 3, 3, 200), (200, 180, 4, 4, 20));
            ParamAlgMicro paramMicro = LatParams();
            paramMicro.DefectCloseSize = 3;
            paramMicro.DarkMinArea = 20;
            HObject hLight, hDark, hDelta;

            PDIAlgTool.InspectByLATHalcon(hImage, FullMask, paramMicro, out hLight, out hDark, out hDelta);
            // The two bright 3 x 3 spots are two columns apart, and the closing joins them into
            // one blob of 20 pixels: their 18 plus 2 that bridge the gap. DarkMinArea 20 drops the
            // 16-pixel dark spot.
            Assert.Equal(new[] { "20@101,103" }, Blobs(hLight));
            Assert.Empty(Blobs(hDark));

            paramMicro.DarkMinArea = 0;
            PDIAlgTool.InspectByLATHalcon(hImage, FullMask, paramMicro, out hLight, out hDark, out hDelta);
            Assert.Equal(new[] { "16@201,181" }, Blobs(hDark));
        }

        [Fact]
        public void InspectByGCHalcon_FindsDefectsFromTheScaledOpeningAndClosing()
        {
            HObject hImage = Halcon(300, 300, 100, (100, 100, 3, 3, 200), (200, 180, 4, 4, 20));
            ParamAlgMicro paramMicro = LatParams();
            HObject hLight, hDark, hDelta;

            PDIAlgTool.InspectByGCHalcon(hImage, FullMask, paramMicro, out hLight, out hDark, out hDelta);
            Assert.Equal(new[] { "9@101,101" }, Blobs(hLight));
            Assert.Equal(new[] { "16@201,181" }, Blobs(hDark));

            // With both scale factors at 0.2, neither of the spots found above is reported.
            paramMicro.GLATLightScaleFactor = 0.2f;
            paramMicro.GLATDarkScaleFactor = 0.2f;
            PDIAlgTool.InspectByGCHalcon(hImage, FullMask, paramMicro, out hLight, out hDark, out hDelta);
            Assert.Empty(Blobs(hLight));
            Assert.Empty(Blobs(hDark));
        }

        [Fact]
        public void RemoveBigDefect_FindsLargeVeryDarkOrBrightPatchesOnly()
        {
            HObject hRegion;

            // A 40 x 40 patch (1600 pixels, centre 50 + 19.5) at gray 10 or 250 is expected to be
            // found. A 10 x 10 patch of 100 pixels and a plain image are not.
            Assert.True(PDIAlgTool.RemoveBigDefect(Halcon(300, 300, 120, (50, 50, 40, 40, 10)), out hRegion, 50, 230, 1000));
            Assert.Equal(new[] { "1600@69,69" }, Blobs(hRegion));
            Assert.True(PDIAlgTool.RemoveBigDefect(Halcon(300, 300, 120, (150, 200, 40, 40, 250)), out hRegion, 50, 230, 1000));
            Assert.False(PDIAlgTool.RemoveBigDefect(Halcon(300, 300, 120, (50, 50, 10, 10, 10)), out hRegion, 50, 230, 1000));
            Assert.False(PDIAlgTool.RemoveBigDefect(Halcon(300, 300, 120), out hRegion, 50, 230, 1000));
        }

        [Fact]
        public void MacroDetect_BrightField_FindsDarkParticlesAwayFromTheEdge()
        {
            HObject hRoi, hFound, hAll;
            // The ROI is centred on (150, 150) with a radius of 140, so its left edge is at column
            // 10, 4 pixels from the particle at column 14.
            PDIAlgTool.GenHalconMask(out hRoi, 150, 150, 140, 140, 0, 40);
            // A square particle inside, one 4 pixels from the ROI's edge, one 30 x 12 (anisometry 2.5).
            HObject hImage = Halcon(300, 300, 150, (130, 130, 20, 20, 60), (142, 14, 16, 16, 60), (60, 120, 12, 30, 60));

            // The two calls differ only in the arguments 10 and 2 against 0 and 3. Only the first
            // call drops the particle near the edge and the 30 x 12 one, whose anisometry of 2.5
            // lies between 2 and 3.
            PDIAlgTool.MacroDetect(hImage, hRoi, out hFound, 30, 200, 100, 0.3, 0, 5, 10, 2, 1);
            PDIAlgTool.MacroDetect(hImage, hRoi, out hAll, 30, 200, 100, 0.3, 0, 5, 0, 3, 1);

            Assert.Equal(new[] { "400@139,139" }, Blobs(hFound));
            Assert.Equal(new[] { "360@65,134", "400@139,139", "256@149,21" }, Blobs(hAll));
        }

        [Fact]
        public void MacroDetect_DarkField_FindsBrightParticlesByTheirSizeAndGray()
        {
            HObject hRoi, hFound;
            PDIAlgTool.GenHalconMask(out hRoi, 150, 150, 140, 140, 0, 40);
            // 3 x 3 spots need a maximum of LightThresh (240), 6 x 6 ones only 200.
            HObject hImage = Halcon(300, 300, 20, (100, 100, 3, 3, 250), (200, 200, 3, 3, 220), (150, 60, 6, 6, 210));

            // The 3 x 3 spot at gray 220 is below 240 and is missed, while the 6 x 6 spot at 210
            // is found.
            PDIAlgTool.MacroDetect(hImage, hRoi, out hFound, 30, 240, 4, 0.5, 0, 2, 0, 3, 0);
            Assert.Equal(new[] { "9@101,101", "36@152,62" }, Blobs(hFound));

            // A bar of 5200 pixels fails the shape filter but is kept for its size, with no other particle.
            PDIAlgTool.MacroDetect(Halcon(300, 300, 20, (20, 140, 260, 20, 250)), hRoi, out hFound, 30, 240, 4, 0.5, 0, 2, 0, 3, 0);
            Assert.Equal(new[] { "5200@149,149" }, Blobs(hFound));
        }

        [Fact]
        public void GenInterSectionMappingIdxs_PairsEachOverlapWithItsRegions()
        {
            HObject hRoi1, hNear1, hNear2;
            HTuple hvIdx1, hvIdx2;
            HOperatorSet.ConcatObj(Rect(10, 10, 12, 30), Rect(10, 50, 12, 70), out hRoi1);
            HOperatorSet.ConcatObj(hRoi1, Rect(100, 10, 101, 20), out hNear1);
            HOperatorSet.ConcatObj(Rect(11, 0, 13, 80), Rect(100, 23, 101, 30), out hNear2);

            // Both rectangles of hRoi1 overlap the single band, so the indices count from 1 and
            // the expected pairs are (1, 1) and (2, 1).
            PDIAlgTool.GenInterSectionMappingIdxs(hRoi1, Rect(11, 0, 13, 80), 0, out hvIdx1, out hvIdx2);
            Assert.Equal(new long[] { 1, 2 }, hvIdx1.LArr);
            Assert.Equal(new long[] { 1, 1 }, hvIdx2.LArr);

            // Regions 2 pixels apart pair up only with a distance above 0.
            PDIAlgTool.GenInterSectionMappingIdxs(hNear1, hNear2, 0, out hvIdx1, out hvIdx2);
            Assert.Equal(new long[] { 1, 2 }, hvIdx1.LArr);
            PDIAlgTool.GenInterSectionMappingIdxs(hNear1, hNear2, 3, out hvIdx1, out hvIdx2);
            Assert.Equal(new long[] { 1, 2, 3 }, hvIdx1.LArr);
            Assert.Equal(new long[] { 1, 1, 2 }, hvIdx2.LArr);
        }
    }
}
