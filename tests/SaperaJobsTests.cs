/*
 * Runs the PDIAlgTool detectors on synthetic images with known square spots on gray 100 and checks
 * the blobs they report. The helpers build shared settings, a blank 300 x 300 output, uniform mask
 * rows and a one-line text per blob, so a whole result list is compared in a single assert. The
 * list-returning LAT and RSNR calls also take two indices and two offsets, which show up in the
 * blob text and coordinates. The O variants return a HALCON region read through TestImages.Blobs,
 * whose centres are truncated to whole pixels.
 */
using System.Collections.Generic;
using System.Linq;
using DALSA.SaperaProcessing.CPro;
using HalconDotNet;
using NORNERIO.Define.PSS;
using Xunit;
using static NORNERIO.Algo.PDI.Tests.TestImages;

namespace NORNERIO.Algo.PDI.Tests
{
    public class SaperaJobsTests
    {
        // A bright 3 x 3 spot, a dark 4 x 4 one, a faint 3 x 3 one (+20) and a bright 2 x 2 one low right.
        private static readonly (int, int, int, int, byte)[] Defects =
            { (50, 60, 3, 3, 200), (200, 150, 4, 4, 60), (120, 40, 3, 3, 120), (250, 250, 2, 2, 200) };

        /// <summary>
        /// Both methods use 51-pixel windows, with LAT factors of 3 and RSNR thresholds of 40 light
        /// and 30 dark. The area range of 1 to 1000 lets even the 2 x 2 spot through.
        /// </summary>
        private static ParamAlgMicro MicroParams()
        {
            return new ParamAlgMicro
            {
                LATLightNSize = 51, LATLightThrF = 3, LATDarkThrF = 3,
                RSNRLightNSize = 51, RSNRLightThrF = 40, RSNRDarkThrF = 30,
                LightMinArea = 1, LightMaxArea = 1000,
            };
        }

        /// <summary>
        /// A blank 8-bit image, used as scratch output and, in the first test, as an output of the
        /// wrong size.
        /// </summary>
        private static CProImage Empty()
        {
            return new CProImage(300, 300, CProData.FormatEnum.FormatUnsignedInt8);
        }

        private static MaskItem[] Mask(int nRows, int nX1, int nX2)
        {
            return Enumerable.Repeat(new MaskItem { X1 = nX1, X2 = nX2 }, nRows).ToArray();
        }

        /// <summary>
        /// Writes area@Y,X, then gray, delta and nRow and nCol run together. For example, "9@51,61
        /// g200 d200 t11" is 9 pixels centred at 51, 61 with indices 1 and 1.
        /// </summary>
        private static string[] Describe(List<BlobInfoNew> lsBlobs)
        {
            return lsBlobs.Select(b => string.Format("{0}@{1},{2} g{3} d{4} t{5}{6}", b.Area, b.Y, b.X, b.Gray, b.Delta, b.nRow, b.nCol)).ToArray();
        }

        [Fact]
        public void LocalAdaptThreshOptimize_MarksTheDefectsOfEveryTile()
        {
            // The 301 x 303 size is no multiple of the 51-pixel window, and the last spot sits in
            // rows 300 to 301 near the border, so partial windows are exercised.
            CProImage imgIn = Gray(301, 303, 100, (40, 40, 3, 3, 200), (30, 250, 2, 2, 30), (220, 60, 1, 1, 180), (300, 298, 2, 2, 10));
            CProImage imgOut = new CProImage(301, 303, CProData.FormatEnum.FormatUnsignedInt8);

            Assert.True(PDIAlgTool.LocalAdaptThreshOptimize(imgIn, imgOut, 51, 51, CProBasic.ThreshOffsetMethod.ThreshOffsetStdDev,
                5, 5, 0, true, CProBasic.ThreshLevelType.ThreshULDynamicLevels, CProBasic.ThreshResultType.ThreshKeepLev));
            // An output of another size cannot take the result.
            Assert.False(PDIAlgTool.LocalAdaptThreshOptimize(imgIn, Empty(), 51, 51, CProBasic.ThreshOffsetMethod.ThreshOffsetStdDev,
                5, 5, 0, true, CProBasic.ThreshLevelType.ThreshULDynamicLevels, CProBasic.ThreshResultType.ThreshKeepLev));

            byte[] aIn = Pixels(imgIn), aOut = Pixels(imgOut);
            // 3*3 + 2*2 + 1 + 2*2 = 18 spot pixels, so each spot pixel and no background pixel
            // becomes 255, whether the spot is brighter or darker.
            Assert.Equal(18, aOut.Count(v => v == 255));
            Assert.All(Enumerable.Range(0, aIn.Length), i => Assert.Equal(aIn[i] == 100 ? 0 : 255, aOut[i]));
        }

        [Fact]
        public void InspectByLAT_SortsTheDefectsInsideTheGlobalMaskIntoLightAndDark()
        {
            CProImage imgPro = Gray(300, 300, 100, Defects);
            MaskItem[] aGlobal = Mask(2300, 1000, 1299);
            // Rows 2240 to 2259 end at column 1200. The 2 x 2 spot at image (250, 250) lands at
            // 2250, 1250 after the offsets and so falls outside the mask.
            for (int r = 2240; r < 2260; r++)
                aGlobal[r].X2 = 1200;
            List<BlobInfoNew> lsLight, lsDark;

            PDIAlgTool.InspectByLAT(2, 3, imgPro, imgPro, Gray(300, 300, 7), Empty(), MicroParams(),
                new ParamExternal { dPixelToMicron = 100 }, null, aGlobal, 1000, 2000, out lsLight, out lsDark);

            // The offsets 1000 and 2000 shift the column and the row: the 3 x 3 spot at (50, 60),
            // centred on 51, 61, is reported at 2051, 1061. The indices 2 and 3 give t23, and d7
            // matches the constant 7 third image.
            Assert.Equal(new[] { "9@2051,1061 g200 d7 t23", "9@2121,1041 g120 d7 t23" }, Describe(lsLight));
            Assert.Equal(new[] { "16@2201.5,1151.5 g60 d7 t23" }, Describe(lsDark));
        }

        [Fact]
        public void InspectByLAT_RemovesBigDefectsFirstWhenAsked()
        {
            // Without removal the 12 x 12 dark spot gives a 144-pixel dark blob centred at 105.5,
            // 205.5. With RemoveBigDefect set it vanishes, while the bright 3 x 3 spot is still
            // found.
            CProImage imgPro = Gray(300, 300, 100, (50, 60, 3, 3, 200), (100, 200, 12, 12, 10));
            ParamAlgMicro paramMicro = MicroParams();
            ParamExternal paramExternal = new ParamExternal { dPixelToMicron = 100 };
            List<BlobInfoNew> lsLight, lsDark;

            PDIAlgTool.InspectByLAT(0, 0, imgPro, imgPro, imgPro, Empty(), paramMicro, paramExternal, null, null, 0, 0,
                out lsLight, out lsDark);
            Assert.Equal(new[] { "144@105.5,205.5 g10 d10 t00" }, Describe(lsDark));

            paramMicro.RemoveBigDefect = true;
            PDIAlgTool.InspectByLAT(0, 0, imgPro, imgPro, imgPro, Empty(), paramMicro, paramExternal, null, null, 0, 0,
                out lsLight, out lsDark);
            Assert.Empty(lsDark);
            Assert.Single(lsLight);
        }

        [Fact]
        public void InspectByLAT_DilatesADirtyImageUntilFewBlobsRemain()
        {
            // Six single pixels lie 3 columns apart, twice the allowed 3 blobs. The expected 54 is
            // six 3 x 3 squares after dilation that touch side by side, forming one blob 3 rows by
            // 18 columns.
            CProImage imgPro = Gray(300, 300, 100, Enumerable.Range(0, 6).Select(i => (100, 100 + 3 * i, 1, 1, (byte)200)).ToArray());
            ParamExternal paramExternal = new ParamExternal
            {
                dPixelToMicron = 100, nDirtyMaxBlobNum = 3, nDirtyMaxTryCount = 2, nDirtyTryDilateSize = 3,
            };
            List<BlobInfoNew> lsLight, lsDark;

            PDIAlgTool.InspectByLAT(0, 0, imgPro, imgPro, imgPro, Empty(), MicroParams(), paramExternal, null, null, 0, 0,
                out lsLight, out lsDark);

            Assert.Equal(new[] { 54 }, lsLight.Select(b => b.Area));
        }

        [Fact]
        public void InspectByRSNR_FindsDefectsPastTheConstantOffsetsInTheLocalMask()
        {
            CProImage imgPro = Gray(300, 300, 100, Defects);
            List<BlobInfoNew> lsLight, lsDark;

            // The mask covers rows 0 to 239 and so drops the row-250 spot. Against gray 100, the
            // 200 spot clears 40 and the 60 spot clears 30, but the faint 120 spot does not.
            PDIAlgTool.InspectByRSNR(1, 1, imgPro, imgPro, imgPro, Empty(), MicroParams(), new ParamExternal(),
                Mask(240, 0, 299), null, 0, 0, out lsLight, out lsDark);

            Assert.Equal(new[] { "9@51,61 g200 d200 t11" }, Describe(lsLight));
            Assert.Equal(new[] { "16@201.5,151.5 g60 d60 t11" }, Describe(lsDark));
        }

        [Fact]
        public void InspectByLATO_GivesTheDefectsInTheMaskFilteredByValidAreas()
        {
            CProImage imgPro = Gray(300, 300, 100, Defects);
            ParamAlgMicro paramMicro = MicroParams();
            HObject hBlobs;

            PDIAlgTool.InspectByLATO(imgPro, Empty(), Rect(0, 0, 239, 299), paramMicro, new ParamExternal(), out hBlobs);
            Assert.Equal(new[] { "9@51,61", "9@121,41", "16@201,151" }, Blobs(hBlobs));

            paramMicro.LightMinArea = 10;
            // A minimum of 10 drops the two 9-pixel spots and keeps only the 16-pixel dark one.
            PDIAlgTool.InspectByLATO(imgPro, Empty(), Rect(0, 0, 239, 299), paramMicro, new ParamExternal(), out hBlobs);
            Assert.Equal(new[] { "16@201,151" }, Blobs(hBlobs));

            paramMicro.LightMaxArea = 0;
            // With LightMaxArea 0 and the full-image rectangle all four spots come back, even the
            // 4-pixel one below the minimum of 10.
            PDIAlgTool.InspectByLATO(imgPro, Empty(), Rect(0, 0, 299, 299), paramMicro, new ParamExternal(), out hBlobs);
            Assert.Equal(4, Blobs(hBlobs).Length);

            // An opening over 3 x 3 drops the 2 x 2 spot.
            paramMicro.DefectOpenSize = 3;
            PDIAlgTool.InspectByLATO(imgPro, Empty(), Rect(0, 0, 299, 299), paramMicro, new ParamExternal(), out hBlobs);
            Assert.Equal(new[] { "9@51,61", "9@121,41", "16@201,151" }, Blobs(hBlobs));
        }

        [Fact]
        public void InspectByRSNRO_GivesTheDefectsPastTheConstantOffsetsInTheMask()
        {
            CProImage imgPro = Gray(300, 300, 100, Defects);
            HObject hBlobs;

            // Same outcome as the list form: the faint +20 spot falls short, and the row-250 spot
            // lies outside rows 0 to 239.
            PDIAlgTool.InspectByRSNRO(imgPro, Empty(), Rect(0, 0, 239, 299), MicroParams(), new ParamExternal(), out hBlobs);

            Assert.Equal(new[] { "9@51,61", "16@201,151" }, Blobs(hBlobs));
        }
    }
}
