/*
 * Inspection routines that pair Sapera CPro images with Halcon regions. CPro handles the fast
 * local adaptive thresholding; Halcon handles masks, morphology and blob selection. Each Inspect
 * method follows one path. It thresholds the processed image into the scratch image imgTemp1 and
 * may blank very large dark or bright areas. It then runs binary morphology and either passes the
 * result to CameraTools.BlobAnalysis or turns it into Halcon blobs filtered by area.
 * GenHalconMask, GenRegionRens and GenInterSectionMappingIdxs build mask regions and overlap index
 * pairs, MacroDetect finds large particles, and small helpers log, time and trim memory.
 */
#region USING

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using DALSA.SaperaProcessing.CPro;
using HalconDotNet;
using NORNERIO.Define;
using NORNERIO.Define.PSS;
using NORNERIO.Algo.PDI;
using NORNERIO.Algo;

#endregion

namespace NORNERIO.Algo.PDI
{
    /// <summary>
    /// Only static methods and no fields, so calls share no state except the process-wide Halcon
    /// system size set by GenHalconMask and the daily log file written by WriteLog.
    /// </summary>
    public class PDIAlgTool
    {
        #region function definition

        /// <summary>
        /// Windows API used by ClearMemory; passing -1 for both sizes asks the system to trim the
        /// working set of the given process.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        public static extern int SetProcessWorkingSetSize(IntPtr process, int minSize, int maxSize);

        /// <summary>
        /// Builds an unrotated ellipse centred at row hv_CenterY, column hv_CenterX, then cuts it
        /// with one straight chord. The chord comes from the horizontal run of a rotated copy of
        /// the ellipse whose length is closest to hv_FlatWidth. That run is widened by 10 pixels at
        /// each end and rotated about the centre. It is then thickened and subtracted, and the
        /// largest remaining piece is the mask.
        /// </summary>
        private static void GenHalconMask(out HObject ho_Mask, HTuple hv_CenterX, HTuple hv_CenterY, HTuple hv_Radius1,
            HTuple hv_Radius2, HTuple hv_Angle, HTuple hv_FlatWidth)
        {
            // Local iconic variables 

            HObject ho_Ellipse1, ho_Ellipse2, ho_Region1;

            // Local control variables 

            HTuple hv_Rows = new HTuple(), hv_StartCols = new HTuple();
            HTuple hv_EndCols = new HTuple(), hv_HomMat2DIdentity = new HTuple();
            HTuple hv_HomMat2DRotate = new HTuple(), hv_RowLD = new HTuple();
            HTuple hv_ColLD = new HTuple(), hv_RowRU = new HTuple();
            HTuple hv_ColRU = new HTuple(), hv_Temp1 = new HTuple();
            HTuple hv_Diff = new HTuple(), hv_Index = new HTuple();
            HTuple hv_Temp_Row = new HTuple(), hv_Temp_Col = new HTuple();
            HTuple hv_Row = new HTuple(), hv_Col = new HTuple();
            // Initialize local and output iconic variables 
            HOperatorSet.GenEmptyObj(out ho_Mask);
            HOperatorSet.GenEmptyObj(out ho_Ellipse1);
            HOperatorSet.GenEmptyObj(out ho_Ellipse2);
            HOperatorSet.GenEmptyObj(out ho_Region1);

            using (HDevDisposeHelper dh = new HDevDisposeHelper())
            {
                // The angle is negated once here. Both the rotated ellipse and the chord rotation
                // below use this negated value, which is in degrees and converted by TupleRad.
                hv_Angle = -hv_Angle;
            }

            using (HDevDisposeHelper dh = new HDevDisposeHelper())
            {
                ho_Ellipse1.Dispose();
                // Ellipse1 is only the source of runs for locating the chord; the mask itself is
                // cut from the unrotated Ellipse2 made next.
                HOperatorSet.GenEllipse(out ho_Ellipse1, hv_CenterY, hv_CenterX, hv_Angle.TupleRad(),
                    hv_Radius1, hv_Radius2);
            }

            ho_Ellipse2.Dispose();
            HOperatorSet.GenEllipse(out ho_Ellipse2, hv_CenterY, hv_CenterX, 0, hv_Radius1, hv_Radius2);

            hv_Rows.Dispose();
            hv_StartCols.Dispose();
            hv_EndCols.Dispose();
            // Each run is one image row of the rotated ellipse with its first and last column,
            // listed from the top row downwards.
            HOperatorSet.GetRegionRuns(ho_Ellipse1, out hv_Rows, out hv_StartCols, out hv_EndCols);

            hv_Temp1.Dispose();
            using (HDevDisposeHelper dh = new HDevDisposeHelper())
            {
                // Only the first FlatWidth*2/3 runs from the top are searched; e.g. FlatWidth 90
                // gives Temp1 60, so runs 0..60 are compared.
                hv_Temp1 = hv_FlatWidth * 2 / 3;
            }

            // Caps the search at the last run index, e.g. an ellipse only 40 rows tall has runs
            // 0..39, so a Temp1 of 60 drops to 39.
            if ((int) (new HTuple(hv_Temp1.TupleGreater(new HTuple(hv_Rows.TupleLength()) - 1))) != 0)
            {
                hv_Temp1.Dispose();
                using (HDevDisposeHelper dh = new HDevDisposeHelper())
                {
                    hv_Temp1 = new HTuple(hv_Rows.TupleLength()) - 1;
                }
            }

            hv_Diff.Dispose();
            using (HDevDisposeHelper dh = new HDevDisposeHelper())
            {
                // Diff is |EndCol - StartCol - FlatWidth| for each searched run, e.g. a run from
                // column 400 to 489 with FlatWidth 90 scores |89 - 90| = 1.
                hv_Diff = (((hv_EndCols - hv_StartCols) - hv_FlatWidth).TupleSelectRange(0, hv_Temp1)).TupleAbs()
                    ;
            }

            hv_Index.Dispose();
            using (HDevDisposeHelper dh = new HDevDisposeHelper())
            {
                // The first entry of TupleSortIndex is the position of the smallest difference;
                // subtracting 1 selects the run one row above that best match.
                hv_Index = new HTuple(((hv_Diff.TupleSortIndex())).TupleSelect(0)) - 1;
            }

            hv_RowLD.Dispose();
            using (HDevDisposeHelper dh = new HDevDisposeHelper())
            {
                hv_RowLD = hv_Rows.TupleSelect(hv_Index);
            }

            hv_ColLD.Dispose();
            using (HDevDisposeHelper dh = new HDevDisposeHelper())
            {
                // Each end of the chosen run is pushed 10 columns outward, so the cut line is 20
                // columns longer than the run itself before rotation.
                hv_ColLD = (hv_StartCols.TupleSelect(hv_Index)) - 10;
            }

            hv_RowRU.Dispose();
            using (HDevDisposeHelper dh = new HDevDisposeHelper())
            {
                hv_RowRU = hv_Rows.TupleSelect(hv_Index);
            }

            hv_ColRU.Dispose();
            using (HDevDisposeHelper dh = new HDevDisposeHelper())
            {
                hv_ColRU = (hv_EndCols.TupleSelect(hv_Index)) + 10;
            }

            hv_Temp_Row.Dispose();
            using (HDevDisposeHelper dh = new HDevDisposeHelper())
            {
                hv_Temp_Row = new HTuple();
                // Temp_Row receives the two column values and Temp_Col the two row values; they go
                // into the transform as its x and y inputs, matching the rotation centre passed as
                // (CenterX, CenterY).
                hv_Temp_Row = hv_Temp_Row.TupleConcat(hv_ColLD, hv_ColRU);
            }

            hv_Temp_Col.Dispose();
            using (HDevDisposeHelper dh = new HDevDisposeHelper())
            {
                hv_Temp_Col = new HTuple();
                hv_Temp_Col = hv_Temp_Col.TupleConcat(hv_RowLD, hv_RowRU);
            }

            hv_HomMat2DIdentity.Dispose();
            HOperatorSet.HomMat2dIdentity(out hv_HomMat2DIdentity);
            hv_HomMat2DRotate.Dispose();
            using (HDevDisposeHelper dh = new HDevDisposeHelper())
            {
                // Rotation by the negated angle about the point (CenterX, CenterY), given in the
                // same column-then-row order as the chord points.
                HOperatorSet.HomMat2dRotate(hv_HomMat2DIdentity, hv_Angle.TupleRad(), hv_CenterX
                    , hv_CenterY, out hv_HomMat2DRotate);
            }

            hv_Row.Dispose();
            hv_Col.Dispose();
            // After the transform hv_Row holds the rotated columns and hv_Col the rotated rows,
            // which is why GenRegionLine takes hv_Col values as its row arguments.
            HOperatorSet.AffineTransPoint2d(hv_HomMat2DRotate, hv_Temp_Row, hv_Temp_Col, out hv_Row
                , out hv_Col);
            using (HDevDisposeHelper dh = new HDevDisposeHelper())
            {
                ho_Region1.Dispose();
                HOperatorSet.GenRegionLine(out ho_Region1, hv_Col.TupleSelect(0), hv_Row.TupleSelect(0),
                    hv_Col.TupleSelect(1), hv_Row.TupleSelect(1));
            }

            // The 2x2 rectangle dilation thickens the one-pixel line so the pieces on either side
            // of it no longer touch through diagonal neighbours when Connection splits them below.
            HOperatorSet.DilationRectangle1(ho_Region1, out ho_Region1, 2, 2);
            
            ho_Mask.Dispose();
            HOperatorSet.Difference(ho_Ellipse2, ho_Region1, out ho_Mask);

            HObject v;
            // Connection separates the ellipse into the pieces left by the cut, and SelectShapeStd
            // with max_area keeps only the largest one, so the segment beyond the chord is
            // dropped.
            HOperatorSet.Connection(ho_Mask, out v);
            ho_Mask.Dispose();
            ho_Mask = v;
            HObject v1;
            HOperatorSet.SelectShapeStd(ho_Mask, out v1, "max_area", 50);
            ho_Mask.Dispose();
            ho_Mask = v1;

            ho_Ellipse1.Dispose();
            ho_Ellipse2.Dispose();
            ho_Region1.Dispose();

            hv_Angle.Dispose();
            hv_Rows.Dispose();
            hv_StartCols.Dispose();
            hv_EndCols.Dispose();
            hv_Temp1.Dispose();
            hv_Diff.Dispose();
            hv_Index.Dispose();
            hv_RowLD.Dispose();
            hv_ColLD.Dispose();
            hv_RowRU.Dispose();
            hv_ColRU.Dispose();
            hv_Temp_Row.Dispose();
            hv_Temp_Col.Dispose();
            hv_HomMat2DIdentity.Dispose();
            hv_HomMat2DRotate.Dispose();
            hv_Row.Dispose();
            hv_Col.Dispose();
        }

        /// <summary>
        /// Sets Halcon's system image width and height to twice the larger radius plus 100000
        /// before building the mask, e.g. radii 1500 and 1200 give 103000. This lets regions of
        /// that size fit inside the system bounds. These settings are process-wide and stay in
        /// effect after the call.
        /// </summary>
        public static void GenHalconMask(out HObject hoMask, double dCenterX, double dCenterY, double dRadius1,
            double dRadius2, double dAngle, double dFlatWidth)
        {
            long needsWidth = (long) (dRadius1 > dRadius2 ? dRadius1 * 2 : dRadius2 * 2) + 100000;

            HOperatorSet.SetSystem("width", needsWidth);
            HOperatorSet.SetSystem("height", needsWidth);
            GenHalconMask(out hoMask, new HTuple(dCenterX), new HTuple(dCenterY), new HTuple(dRadius1),
                new HTuple(dRadius2), new HTuple(dAngle), new HTuple(dFlatWidth));
        }
        

        /// <summary>
        /// Converts a mask table into one region. Entry i becomes the run on row i from column X1
        /// to X2, and values of 0 or below become 0. For example, entry 3 holding X1 = -5 and X2 =
        /// 120 gives row 3, columns 0..120.
        /// </summary>
        public static void GenRegionRens(MaskItem[] aMask, out HObject hRegMask)
        {
            int iLen = aMask.Length;
            var aX1 = new int[iLen];
            var aX2 = new int[iLen];
            var aY = new int[iLen];

            for (var i = 0; i < iLen; i++)
            {
                aY[i] = i;
                aX1[i] = aMask[i].X1 <= 0 ? 0 : aMask[i].X1;
                aX2[i] = aMask[i].X2 <= 0 ? 0 : aMask[i].X2;
            }

            HOperatorSet.GenRegionRuns(out hRegMask, aY, aX1, aX2);

        }

        /// <summary>
        /// 優化多核LocalAdaptThresh運算
        /// </summary>
        /// <param name="imgIn"></param>
        /// <param name="imgOut"></param>
        /// <param name="iLocalWidth"></param>
        /// <param name="iLocalHeight"></param>
        /// <param name="offsetMethod"></param>
        /// <param name="loOffset"></param>
        /// <param name="hiOffset"></param>
        /// <param name="minOffsetBase"></param>
        /// <param name="invert"></param>
        /// <param name="levels"></param>
        /// <param name="result"></param>
        /// <param name="iRowNum"></param>
        /// <param name="iColNum"></param>
        /// <returns></returns>
        public static bool LocalAdaptThreshOptimize(CProImage imgIn, CProImage imgOut,
            int iLocalWidth, int iLocalHeight,
            CProBasic.ThreshOffsetMethod offsetMethod,
            float loOffset, float hiOffset, float minOffsetBase, bool invert,
            CProBasic.ThreshLevelType levels,
            CProBasic.ThreshResultType result,
            int iRowNum = 2, int iColNum = 2)
        {
            int width = imgIn.Width;
            int height = imgIn.Height;
            bool bNewImageFlag = false;
            // A fresh 8-bit output is made when the given one is missing, has the wrong format or
            // has the wrong size. That new image is local only and never reaches the caller, so it
            // is disposed at the end and false is returned.
            if (imgOut == null) bNewImageFlag = true;
            else if (imgOut.Format != CProData.FormatEnum.FormatUnsignedInt8) bNewImageFlag = true;
            else if (imgOut.Width != width || imgOut.Height != height) bNewImageFlag = true;

            if (bNewImageFlag)
                imgOut = new CProImage(width, height, CProData.FormatEnum.FormatUnsignedInt8);

            // The image is cut into iRowNum by iColNum tiles. The last row and column absorb the
            // remainder, e.g. width 1000 with 3 columns gives tiles 333, 333 and 334 wide. A count
            // of 0 makes this integer division throw.
            int iSubWidth = width / iColNum;
            int iSubHeight = height / iRowNum;

            var ptrIn = imgIn.GetData();
            var aImageIn = new CProImage[iColNum * iRowNum];

            var ptrOut = imgOut.GetData();
            var aImageOut = new CProImage[iColNum * iRowNum];

            for (int i = 0; i < iRowNum; i++)
            {
                for (int j = 0; j < iColNum; j++)
                {
                    int index = i * iColNum + j;
                    int iNowWidth = iSubWidth;
                    int iNowHeight = iSubHeight;
                    int iNowOffsetX = j * iSubWidth;
                    int iNowOffsetY = i * iSubHeight;

                    if (i == iRowNum - 1)
                        iNowHeight = height - (iRowNum - 1) * iSubHeight;

                    if (j == iColNum - 1)
                        iNowWidth = width - (iColNum - 1) * iSubWidth;

                    // Each tile image takes the full image size, the data pointer of imgIn or
                    // imgOut and a CProRect marking its area. Nothing is copied back afterwards,
                    // so imgOut receives results only through the pointer shared by the output
                    // tiles.
                    aImageIn[index] = new CProImage(width, height, imgIn.Format,
                        new CProRect(iNowOffsetX, iNowOffsetY, iNowWidth, iNowHeight),
                        ptrIn, false);

                    aImageOut[index] = new CProImage(width, height,
                        CProData.FormatEnum.FormatUnsignedInt8,
                        new CProRect(iNowOffsetX, iNowOffsetY, iNowWidth, iNowHeight),
                        ptrOut, false);

                }
            }

            CProBasic basic = new CProBasic();
            // All tiles run concurrently through one shared CProBasic instance; by the arithmetic
            // above the output rectangles never overlap and together cover the whole image.
            Parallel.For(0, iColNum * iRowNum, (int i) =>
            {
                basic.LocalAdaptThresh(aImageIn[i], aImageOut[i],
                    iLocalWidth, iLocalHeight,
                    offsetMethod,
                    loOffset, hiOffset, minOffsetBase, invert, levels, result);
            });

            // Parallel.For returns only when every tile is finished, so disposing the processor
            // and the tile images here cannot cut a tile short.
            basic.Dispose();

            for (int i = 0; i < iColNum * iRowNum; i++)
            {
                aImageIn[i].Dispose();
                aImageOut[i].Dispose();
            }

            if (bNewImageFlag)
                imgOut.Dispose();
            // The return value tells whether the caller's imgOut now holds the thresholded image.
            return !bNewImageFlag;
        }

        /// <summary>
        /// Light and dark blob detection passed through for position iRow, iCol. It uses a
        /// standard-deviation local adaptive threshold into imgTemp1, optional blanking of very
        /// large defects, binary morphology and the optional local mask. CameraTools.BlobAnalysis
        /// then splits the binary blobs into light and dark lists using imgGray, imgDelta, the
        /// global mask and the offsets.
        /// </summary>
        public static void InspectByLAT(int iRow, int iCol, CProImage imgPro, CProImage imgGray, CProImage imgDelta, CProImage imgTemp1,
            ParamAlgMicro paramAlgMicro, ParamExternal paramExternal,
            MaskItem[] aLocalMask,
            MaskItem[] aGlobalMask,
            int iOffsetX, int iOffsetY,
            out List<BlobInfoNew> lsBlobLight, out List<BlobInfoNew> lsBlobDark)
        {
            int iFactor = 1;
            // LATDarkThrF is the low offset and LATLightThrF the high offset, with a square window
            // of LATLightNSize. iFactor 1 leaves them unchanged. imgTemp1 keeps the result only
            // when it is 8-bit and the size of imgPro.
            LocalAdaptThreshOptimize(imgPro, imgTemp1,
                              paramAlgMicro.LATLightNSize, paramAlgMicro.LATLightNSize,
                              CProBasic.ThreshOffsetMethod.ThreshOffsetStdDev,
                              paramAlgMicro.LATDarkThrF * iFactor, paramAlgMicro.LATLightThrF * iFactor, 0,
                              true, CProBasic.ThreshLevelType.ThreshULDynamicLevels, CProBasic.ThreshResultType.ThreshKeepLev);

            HObject regLargeParticle = null;
            // Area in pixels of a circle of diameter 1000 / dPixelToMicron. For example,
            // dPixelToMicron 5 gives radius 100 and (int)(10000 * PI) = 31415 pixels, the smallest
            // area RemoveBigDefect keeps.
            int largeParticleArea = (int)(Math.Pow(1000 / paramExternal.dPixelToMicron / 2, 2) * Math.PI);
            HOperatorSet.GenEmptyObj(out regLargeParticle);
            HObject hImg;
            Convert_Sapera_Halcon.CProImage2HalconImage(imgPro, out hImg);
            // Pixels below 50 or above 230 form the candidate areas. When any area passes the size
            // test, its runs are written as 0 into imgTemp1 so they cannot become blobs. With
            // RemoveBigDefect off, regLargeParticle stays the empty object created above.
            if (paramAlgMicro.RemoveBigDefect && RemoveBigDefect(hImg, out regLargeParticle, 50, 230, largeParticleArea))
            {
                List<int> lrows, lcols, lruns;
                HalconTool.HRegion2RunsList(regLargeParticle, out lrows, out lcols, out lruns);
                if (lrows.Count > 0)
                    WaferMask.MaskImage(imgTemp1, lrows, lcols, lruns, 0);
            }
            hImg.Dispose();
            regLargeParticle.Dispose();


            // Binary morphology runs in this fixed order, close, dilate, open, erode, each step
            // using its own size from paramAlgMicro.
            CProImage imgBin = CameraTools.BinaryMorphology(imgTemp1,
                new List<string> { "Close", "Dilate", "Open", "Erode" },
                new List<int>
                {
                    paramAlgMicro.DefectCloseSize, paramAlgMicro.DefectDilateSize, paramAlgMicro.DefectOpenSize,
                    paramAlgMicro.DefectErodeSize
                });

            // A null aLocalMask skips local masking; otherwise the mask is applied to the binary
            // image with value 0 before blob analysis.
            if (aLocalMask != null)
                WaferMask.MakeMaskImageEx(imgBin, aLocalMask, 0);

            // Light blobs are bounded by LightMinArea and LightMaxArea, and EDGEExtendSize and the
            // three nDirty settings pass straight through to BlobAnalysis.
            CameraTools.BlobAnalysis(iRow, iCol, imgBin, imgGray, imgDelta,
                aGlobalMask,
                iOffsetX, iOffsetY,
                paramAlgMicro.LightMinArea, paramAlgMicro.LightMaxArea,
                paramAlgMicro.EDGEExtendSize,
                out lsBlobLight, out lsBlobDark,
                paramExternal.nDirtyMaxTryCount, paramExternal.nDirtyMaxBlobNum, paramExternal.nDirtyTryDilateSize);
        }

        /// <summary>
        /// Same thresholding, large-defect blanking and morphology as InspectByLAT, but the result
        /// is one Halcon region set instead of light and dark lists. It holds the set pixels of the
        /// binary image, clipped to hRegMask, split into connected blobs and filtered by area.
        /// </summary>
        public static void InspectByLATO(CProImage imgPro, CProImage imgTemp1, HObject hRegMask,
                                         ParamAlgMicro paramAlgMicro, ParamExternal paramExternal,
                                         out HObject lsAllBlobs)
        {
            int iFactor = 1;
            LocalAdaptThreshOptimize(imgPro, imgTemp1,
                              paramAlgMicro.LATLightNSize, paramAlgMicro.LATLightNSize,
                              CProBasic.ThreshOffsetMethod.ThreshOffsetStdDev,
                              paramAlgMicro.LATDarkThrF * iFactor, paramAlgMicro.LATLightThrF * iFactor, 0,
                              true, CProBasic.ThreshLevelType.ThreshULDynamicLevels, CProBasic.ThreshResultType.ThreshKeepLev);

            HObject regLargeParticle = null;
            int largeParticleArea = (int)(Math.Pow(1000 / paramExternal.dPixelToMicron / 2, 2) * Math.PI);
            HOperatorSet.GenEmptyObj(out regLargeParticle);
            HObject hImg;
            Convert_Sapera_Halcon.CProImage2HalconImage(imgPro, out hImg);
            if (paramAlgMicro.RemoveBigDefect && RemoveBigDefect(hImg, out regLargeParticle, 50, 230, largeParticleArea))
            {
                List<int> lrows, lcols, lruns;
                HalconTool.HRegion2RunsList(regLargeParticle, out lrows, out lcols, out lruns);
                if (lrows.Count > 0)
                    WaferMask.MaskImage(imgTemp1, lrows, lcols, lruns, 0);
            }
            hImg.Dispose();
            regLargeParticle.Dispose();

            CProImage imgBin = CameraTools.BinaryMorphology(imgTemp1,
                new List<string> { "Close", "Dilate", "Open", "Erode" },
                new List<int>
                {
                    paramAlgMicro.DefectCloseSize, paramAlgMicro.DefectDilateSize, paramAlgMicro.DefectOpenSize,
                    paramAlgMicro.DefectErodeSize
                });

            HOperatorSet.GenEmptyObj(out lsAllBlobs);
            HObject halimg;
            Convert_Sapera_Halcon.CProImage2HalconImage(imgBin, out halimg);
            // Only pixels of exactly 255 count as set in the morphology result.
            HOperatorSet.Threshold(halimg, out lsAllBlobs, 255, 255);
            // Clipping to hRegMask happens before Connection, so a blob crossing the mask edge is
            // cut and only its inside part is measured by the area test.
            HOperatorSet.Intersection(lsAllBlobs, hRegMask, out lsAllBlobs);
            HOperatorSet.Connection(lsAllBlobs, out lsAllBlobs);
            // When LightMinArea is not below LightMaxArea, the range falls back to 1..99999999,
            // which keeps every blob up to that size.
            if (paramAlgMicro.LightMinArea < paramAlgMicro.LightMaxArea)
            {
                HOperatorSet.SelectShape(lsAllBlobs, out lsAllBlobs,
                                        "area", "and", paramAlgMicro.LightMinArea, paramAlgMicro.LightMaxArea);
            }
            else
            {
                HOperatorSet.SelectShape(lsAllBlobs, out lsAllBlobs,
                                        "area", "and", 1, 99999999);
            }
            halimg.Dispose();
        }

        /// <summary>
        /// Variant of InspectByLATO that thresholds the whole image in one call with a constant
        /// offset and skips large-defect blanking. RSNRDarkThrF is the low offset, RSNRLightThrF
        /// the high offset, and the window is RSNRLightNSize. Morphology, masking and area
        /// selection are the same.
        /// </summary>
        public static void InspectByRSNRO(CProImage imgPro, CProImage imgTemp1, HObject hRegMask,
                                         ParamAlgMicro paramAlgMicro, ParamExternal paramsExternal,
                                         out HObject lsAllBlobs)
        {
            CProBasic cProBasic = new CProBasic();
            // Unlike the LAT path this threshold runs once on the full image rather than through
            // the tiled parallel helper, and its output size is not checked.
            cProBasic.LocalAdaptThresh(imgPro, imgTemp1,
                paramAlgMicro.RSNRLightNSize, paramAlgMicro.RSNRLightNSize,
                CProBasic.ThreshOffsetMethod.ThreshOffsetConstant,
                paramAlgMicro.RSNRDarkThrF, paramAlgMicro.RSNRLightThrF, 0,
                true, CProBasic.ThreshLevelType.ThreshULDynamicLevels, CProBasic.ThreshResultType.ThreshKeepLev);
            cProBasic.Dispose();


            CProImage imgBin = CameraTools.BinaryMorphology(imgTemp1,
                new List<string> { "Close", "Dilate", "Open", "Erode" },
                new List<int>
                {
                    paramAlgMicro.DefectCloseSize, paramAlgMicro.DefectDilateSize, paramAlgMicro.DefectOpenSize,
                    paramAlgMicro.DefectErodeSize
                });

            HOperatorSet.GenEmptyObj(out lsAllBlobs);
            HObject halimg;
            Convert_Sapera_Halcon.CProImage2HalconImage(imgBin, out halimg);
            HOperatorSet.Threshold(halimg, out lsAllBlobs, 255, 255);
            HOperatorSet.Intersection(lsAllBlobs, hRegMask, out lsAllBlobs);
            HOperatorSet.Connection(lsAllBlobs, out lsAllBlobs);
            // Same area rule as InspectByLATO: a min not below the max selects 1..99999999.
            if (paramAlgMicro.LightMinArea < paramAlgMicro.LightMaxArea)
            {
                HOperatorSet.SelectShape(lsAllBlobs, out lsAllBlobs,
                                        "area", "and", paramAlgMicro.LightMinArea, paramAlgMicro.LightMaxArea);
            }
            else
            {
                HOperatorSet.SelectShape(lsAllBlobs, out lsAllBlobs,
                    "area", "and", 1, 99999999);
            }
            halimg.Dispose();
        }

        /// <summary>
        /// Same light and dark blob lists as InspectByLAT, but thresholded with the constant RSNR
        /// offsets in one call and without large-defect blanking.
        /// </summary>
        public static void InspectByRSNR(int iRow,int iCol,CProImage imgPro, CProImage imgGray, CProImage imgDelta, CProImage imgTemp1,
            ParamAlgMicro paramAlgMicro, ParamExternal paramExternal,
            MaskItem[] aLocalMask,
            MaskItem[] aGlobalMask,
            int iOffsetX, int iOffsetY,
            out List<BlobInfoNew> lsBlobLight, out List<BlobInfoNew> lsBlobDark)
        {
            CProBasic cProBasic = new CProBasic();
            cProBasic.LocalAdaptThresh(imgPro, imgTemp1,
                paramAlgMicro.RSNRLightNSize, paramAlgMicro.RSNRLightNSize,
                CProBasic.ThreshOffsetMethod.ThreshOffsetConstant,
                paramAlgMicro.RSNRDarkThrF, paramAlgMicro.RSNRLightThrF, 0,
                true, CProBasic.ThreshLevelType.ThreshULDynamicLevels, CProBasic.ThreshResultType.ThreshKeepLev);
            cProBasic.Dispose();


            CProImage imgBin = CameraTools.BinaryMorphology(imgTemp1,
                new List<string> { "Close", "Dilate", "Open", "Erode" },
                new List<int>
                {
                    paramAlgMicro.DefectCloseSize, paramAlgMicro.DefectDilateSize, paramAlgMicro.DefectOpenSize,
                    paramAlgMicro.DefectErodeSize
                });

            if (aLocalMask != null)
                WaferMask.MakeMaskImageEx(imgBin, aLocalMask, 0);

            CameraTools.BlobAnalysis(iRow,iCol,imgBin, imgGray, imgDelta,
                aGlobalMask,
                iOffsetX, iOffsetY,
                paramAlgMicro.LightMinArea, paramAlgMicro.LightMaxArea,
                paramAlgMicro.EDGEExtendSize,
                out lsBlobLight, out lsBlobDark,
                paramExternal.nDirtyMaxTryCount, paramExternal.nDirtyMaxBlobNum, paramExternal.nDirtyTryDilateSize);
        }

        /// <summary>
        /// Finds tiny bright specks. Pixels brighter than their local mean by at least
        /// hv_LGrayThresh are grouped into blobs. Only blobs of 1 to 4 pixels that fit within 2 by
        /// 2 are kept, and of those only the ones whose mean gray times area exceeds
        /// hv_HGrayThresh.
        /// </summary>
        private static void MicroLAT(HObject ho_Image, out HObject ho_Blobs, HTuple hv_MaskHeight,
            HTuple hv_MaskWidth, HTuple hv_LGrayThresh, HTuple hv_HGrayThresh)
        {
            // Local iconic variables 

            HObject ho_ImageMean, ho_Regions;
            HObject ho_SelectedRegions;

            // Local control variables 

            HTuple hv_mean = null, hv_area = null;
            HTuple hv_MulArea = null, hv_SortIndex = null;

            // Initialize local and output iconic variables 
            HOperatorSet.GenEmptyObj(out ho_Blobs);
            HOperatorSet.GenEmptyObj(out ho_ImageMean);
            HOperatorSet.GenEmptyObj(out ho_Regions);

            ho_ImageMean.Dispose();

            HOperatorSet.MeanImage(ho_Image, out ho_ImageMean, hv_MaskWidth, hv_MaskHeight);
            ho_Regions.Dispose();

            HOperatorSet.DynThreshold(ho_Image, ho_ImageMean, out ho_Regions, hv_LGrayThresh, "light");

            HObject v;
            HOperatorSet.Connection(ho_Regions, out v);
            ho_Regions.Dispose();
            ho_Regions = v;

            HOperatorSet.SelectShape(ho_Regions, out ho_SelectedRegions, (new HTuple("area")).TupleConcat(
                   "width").TupleConcat("height"), "and", (new HTuple(1)).TupleConcat(1).TupleConcat(1),
                (new HTuple(4)).TupleConcat(2).TupleConcat(2));
            ho_Regions.Dispose();
            ho_Regions = ho_SelectedRegions;

            HOperatorSet.GrayFeatures(ho_Regions, ho_Image, "mean", out hv_mean);
            HOperatorSet.RegionFeatures(ho_Regions, "area", out hv_area);
            // Mean gray times area is the summed brightness of a speck, e.g. 3 pixels of mean 180
            // give 540 and pass a limit of 500.
            hv_MulArea = hv_mean * hv_area;

            // TupleFind yields -1 when no speck passes, and adding 1 turns that into a single 0,
            // which the next test catches; otherwise the tuple holds the 1-based object indices
            // SelectObj expects.
            hv_SortIndex = (((hv_MulArea.TupleGreaterElem(hv_HGrayThresh))).TupleFind(1)) + 1;

            if ((int)((new HTuple(hv_SortIndex.TupleEqual(0)))) != 0)
            {
                ho_Blobs.Dispose();
                HOperatorSet.GenEmptyObj(out ho_Blobs);
            }
            else
            {
                ho_Blobs.Dispose();
                HOperatorSet.SelectObj(ho_Regions, out ho_Blobs, hv_SortIndex);
            }
            ho_ImageMean.Dispose();
            ho_Regions.Dispose();
        }

        /// <summary>
        /// Runs MicroLAT with a square LATLightNSize window, LATDarkThrF as the local contrast and
        /// LATLightThrF as the summed-brightness limit, then filters the specks against hLocalMask.
        /// </summary>
        public static void InspectByMicroLAT(HObject imgGray,
                                             HObject hLocalMask,
                                             ParamAlgMicro paramAlgMicro,
                                             out HObject lsAllBlobs)
        {
            HOperatorSet.GenEmptyObj(out lsAllBlobs);

            MicroLAT(imgGray,
                     out lsAllBlobs,
                     paramAlgMicro.LATLightNSize,
                     paramAlgMicro.LATLightNSize,
                     paramAlgMicro.LATDarkThrF,
                     paramAlgMicro.LATLightThrF);

            // overlaps_rel from 80 to 100 keeps only specks with at least 80 percent of their area
            // inside hLocalMask.
            HOperatorSet.SelectShapeProto(lsAllBlobs,
                hLocalMask,
                out lsAllBlobs,
                "overlaps_rel", 80, 100);
        }
        /// <summary>
        /// Light and dark detection done entirely in Halcon. Each pixel is compared with the mean
        /// of a LATLightNSize square around it. Pixels brighter by at least |LATLightThrF| become
        /// light candidates, and pixels darker by at least |LATDarkThrF| become dark candidates.
        /// Both are clipped to hLocalMask, optionally closed, split into blobs and area filtered;
        /// hDeltaImage is returned as an empty object.
        /// </summary>
        public static void InspectByLATHalcon(HObject imgGray,
                                              HObject hLocalMask,
                                              ParamAlgMicro paramAlgMicro,
                                              out HObject lsLightBlobs,
                                              out HObject lsDarkBlobs,
                                              out HObject hDeltaImage)
        {
            HOperatorSet.GenEmptyObj(out lsLightBlobs);
            HOperatorSet.GenEmptyObj(out lsDarkBlobs);
            HOperatorSet.GenEmptyObj(out hDeltaImage);

            HObject mean_image = new HObject();
            HObject even_normal_light = new HObject();
            HObject even_normal_dark = new HObject();

            HOperatorSet.MeanImage(imgGray,
                out mean_image,
                paramAlgMicro.LATLightNSize,
                paramAlgMicro.LATLightNSize);

            //亮特檢測
            even_normal_light.Dispose();
            // Math.Abs makes a negative stored threshold act as its magnitude, e.g. -12 and 12
            // both mean 12 gray levels.
            HOperatorSet.DynThreshold(imgGray,
                mean_image,
                out even_normal_light,
                Math.Abs(paramAlgMicro.LATLightThrF), "light");

            //暗特檢測
            even_normal_dark.Dispose();
            HOperatorSet.DynThreshold(imgGray,
                mean_image,
                out even_normal_dark,
                Math.Abs(paramAlgMicro.LATDarkThrF), "dark");

            HOperatorSet.Intersection(even_normal_light, hLocalMask, out even_normal_light);
            HOperatorSet.Intersection(even_normal_dark, hLocalMask, out even_normal_dark);

            // A circular closing of radius DefectCloseSize merges nearby candidate pixels before
            // Connection; a size of 0 or less skips it.
            if (paramAlgMicro.DefectCloseSize > 0)
            {
                HOperatorSet.ClosingCircle(even_normal_light,
                    out even_normal_light,
                    paramAlgMicro.DefectCloseSize);

                HOperatorSet.ClosingCircle(even_normal_dark,
                    out even_normal_dark,
                    paramAlgMicro.DefectCloseSize);
            }
            HOperatorSet.Connection(even_normal_light, out lsLightBlobs);
            HOperatorSet.Connection(even_normal_dark, out lsDarkBlobs);
            HTuple cntLight;
            HOperatorSet.CountObj(lsLightBlobs, out cntLight);
            HTuple cntDark;
            HOperatorSet.CountObj(lsDarkBlobs, out cntDark);
            // The area filter runs only when there are blobs and LightMinArea is positive and
            // below LightMaxArea. Otherwise every blob is kept, e.g. min 0 and max 500 keep all
            // light blobs whatever their size.
            if (cntLight > 0)
            {
                if (paramAlgMicro.LightMaxArea > paramAlgMicro.LightMinArea && paramAlgMicro.LightMinArea > 0)
                {
                    HOperatorSet.SelectShape(lsLightBlobs, out lsLightBlobs, "area",
                                             "and", paramAlgMicro.LightMinArea, paramAlgMicro.LightMaxArea);
                }
            }
            else
            {
                HOperatorSet.GenEmptyObj(out lsLightBlobs);
            }

            // Dark blobs follow the same rule with their own DarkMinArea and DarkMaxArea limits.
            if (cntDark > 0)
            {
                if (paramAlgMicro.DarkMaxArea > paramAlgMicro.DarkMinArea && paramAlgMicro.DarkMinArea > 0)
                {
                    HOperatorSet.SelectShape(lsDarkBlobs, out lsDarkBlobs, "area",
                                             "and", paramAlgMicro.DarkMinArea, paramAlgMicro.DarkMaxArea);
                }
            }
            else
            {
                HOperatorSet.GenEmptyObj(out lsDarkBlobs);
            }

            mean_image.Dispose();
            even_normal_light.Dispose();
            even_normal_dark.Dispose();
        }
        /// <summary>
        /// Same outputs as InspectByLATHalcon, but the reference image comes from gray morphology.
        /// An octagon gray opening of LATLightNSize removes bright details smaller than the shape,
        /// so the scaled absolute difference to it marks them. A gray closing of LATDarkNSize does
        /// the same for dark details. Masking, closing and area rules then match the LAT version.
        /// </summary>
        public static void InspectByGCHalcon(HObject imgGray,
                                             HObject hLocalMask,
                                             ParamAlgMicro paramAlgMicro,
                                             out HObject lsLightBlobs,
                                             out HObject lsDarkBlobs,
                                             out HObject hDeltaImage)
        {
            HOperatorSet.GenEmptyObj(out lsLightBlobs);
            HOperatorSet.GenEmptyObj(out lsDarkBlobs);
            HOperatorSet.GenEmptyObj(out hDeltaImage);

            HObject mean_image = new HObject();
            HObject delta_image_light = new HObject();
            HObject delta_image_dark = new HObject();
            HObject even_normal_light = new HObject();
            HObject even_normal_dark = new HObject();

            HOperatorSet.GrayOpeningShape(imgGray,
                                          out mean_image,
                                          paramAlgMicro.LATLightNSize,
                                          paramAlgMicro.LATLightNSize,
                                          "octagon");

            // The difference is multiplied by GLATLightScaleFactor before thresholding, e.g. a
            // difference of 6 with factor 2.5 becomes 15 and passes a threshold of 12.
            HOperatorSet.AbsDiffImage(imgGray,
                                      mean_image,
                                      out delta_image_light,
                                      paramAlgMicro.GLATLightScaleFactor);

            //亮特檢測脈絡法
            even_normal_light.Dispose();
            // Every scaled difference from |LATLightThrF| up to 255 is a light candidate.
            HOperatorSet.Threshold(delta_image_light,
                                    out even_normal_light,
                                    Math.Abs(paramAlgMicro.LATLightThrF),
                                    255);
            delta_image_light.Dispose();

            //暗特圖像計算

            mean_image.Dispose();
            // mean_image is released and refilled with the closing result; the dark side uses
            // LATDarkNSize and GLATDarkScaleFactor rather than the light settings.
            HOperatorSet.GrayClosingShape(imgGray,
                                           out mean_image,
                                           paramAlgMicro.LATDarkNSize,
                                           paramAlgMicro.LATDarkNSize,
                                           "octagon");

            HOperatorSet.AbsDiffImage(imgGray,
                                       mean_image,
                                       out delta_image_dark,
                                       paramAlgMicro.GLATDarkScaleFactor);

            //暗特檢測
            even_normal_dark.Dispose();
            HOperatorSet.Threshold(delta_image_dark,
                                    out even_normal_dark,
                                    Math.Abs(paramAlgMicro.LATDarkThrF),
                                    255);
            delta_image_dark.Dispose();

            HOperatorSet.Intersection(even_normal_light, hLocalMask, out even_normal_light);
            HOperatorSet.Intersection(even_normal_dark, hLocalMask, out even_normal_dark);

            if (paramAlgMicro.DefectCloseSize > 0)
            {
                HOperatorSet.ClosingCircle(even_normal_light,
                    out even_normal_light,
                    paramAlgMicro.DefectCloseSize);

                HOperatorSet.ClosingCircle(even_normal_dark,
                    out even_normal_dark,
                    paramAlgMicro.DefectCloseSize);
            }
            HOperatorSet.Connection(even_normal_light, out lsLightBlobs);
            HOperatorSet.Connection(even_normal_dark, out lsDarkBlobs);
            HTuple cntLight;
            HOperatorSet.CountObj(lsLightBlobs, out cntLight);
            HTuple cntDark;
            HOperatorSet.CountObj(lsDarkBlobs, out cntDark);
            if (cntLight > 0)
            {
                if (paramAlgMicro.LightMaxArea > paramAlgMicro.LightMinArea && paramAlgMicro.LightMinArea > 0)
                {
                    HOperatorSet.SelectShape(lsLightBlobs, out lsLightBlobs, "area",
                                             "and", paramAlgMicro.LightMinArea, paramAlgMicro.LightMaxArea);
                }
            }
            else
            {
                HOperatorSet.GenEmptyObj(out lsLightBlobs);
            }

            if (cntDark > 0)
            {
                if (paramAlgMicro.DarkMaxArea > paramAlgMicro.DarkMinArea && paramAlgMicro.DarkMinArea > 0)
                {
                    HOperatorSet.SelectShape(lsDarkBlobs, out lsDarkBlobs, "area",
                                             "and", paramAlgMicro.DarkMinArea, paramAlgMicro.DarkMaxArea);
                }
            }
            else
            {
                HOperatorSet.GenEmptyObj(out lsDarkBlobs);
            }

            mean_image.Dispose();
            delta_image_light.Dispose();
            delta_image_dark.Dispose();
            even_normal_light.Dispose();
            even_normal_dark.Dispose();
        }

        /// <summary>
        /// Finds large areas that are very dark (0..iMinThr) or very bright (iMaxThr..255), bridges
        /// gaps with a radius 50 circular closing and fills holes. It keeps connected parts of at
        /// least iMinArea pixels and returns them merged into one region, along with whether that
        /// region holds any pixels.
        /// </summary>
        public static bool RemoveBigDefect(HObject ho_ImageGray, out HObject ho_ImageResult,
            int iMinThr = 50, int iMaxThr = 200, int iMinArea = 10000)
        {
            // Local iconic variables 

            HObject ho_RegionBlack = null, ho_RegionWhite = null;
            HObject ho_RegionUnion = null, ho_RegionClosing = null;
            HObject ho_RegionFillUp = null, ho_RegionConnection = null;
            HObject ho_regionResult = null, ho_EmptyObject = null;

            // Local control variables 

            HTuple hv_ObjectSelected = null;
            HOperatorSet.Threshold(ho_ImageGray, out ho_RegionBlack, 0, iMinThr);
            HOperatorSet.Threshold(ho_ImageGray, out ho_RegionWhite, iMaxThr, 255);
            HOperatorSet.Union2(ho_RegionBlack, ho_RegionWhite, out ho_RegionUnion);
            // The closing and FillUp make a ring or cluster of extreme pixels count as one solid
            // area, so its full enclosed size is tested against iMinArea.
            HOperatorSet.ClosingCircle(ho_RegionUnion, out ho_RegionClosing, 50);
            HOperatorSet.FillUp(ho_RegionClosing, out ho_RegionFillUp);
            HOperatorSet.Connection(ho_RegionFillUp, out ho_RegionConnection);
            HOperatorSet.SelectShape(ho_RegionConnection, out ho_regionResult, "area", "and",
                iMinArea, int.MaxValue);
            HOperatorSet.Union1(ho_regionResult, out ho_ImageResult);

            HOperatorSet.GenEmptyRegion(out ho_EmptyObject);
            // Comparing with an empty region gives 1 when nothing was found, so the method returns
            // true exactly when the merged result contains pixels.
            HOperatorSet.TestEqualRegion(ho_EmptyObject, ho_ImageResult, out hv_ObjectSelected);
            ho_RegionBlack.Dispose();
            ho_RegionWhite.Dispose();
            ho_RegionUnion.Dispose();
            ho_RegionClosing.Dispose();
            ho_RegionFillUp.Dispose();
            ho_RegionConnection.Dispose();
            ho_EmptyObject.Dispose();
            ho_regionResult.Dispose();

            // A result tuple with no value also counts as nothing found.
            if (hv_ObjectSelected.ToIArr().Length == 0)
                return false;

            return (int)hv_ObjectSelected == 0;
        }
        /// <summary>
        /// Finds large particles inside ho_ROI and returns them as separate connected regions. With
        /// hv_ImageType 1 it joins dark pixels, relative to a 500 by 500 mean, with optional very
        /// bright ones, then grows shape-selected seeds and fills them. Any other type looks for
        /// small bright spots relative to a row-wise mean. Both paths can drop particles near the
        /// ROI border, and hv_bGeneralMode adds extra areas.
        /// </summary>
        public static void MacroDetect(HObject ho_Image, HObject ho_ROI, out HObject ho_LargeParticle, HTuple hv_DarkThresh,
            HTuple hv_LightThresh, HTuple hv_MinArea, HTuple hv_MinCircularity, HTuple hv_bGeneralMode,
            HTuple hv_ClosingValue, HTuple hv_IndentValue, HTuple hv_MaxAnisometry, HTuple hv_ImageType)
        {
            // Local iconic variables 

            HObject ho_RegionLightBlob = null, ho_RegionDarkBlob = null;
            HObject ho_RegionAllBlob = null, ho_SelectedRegionBlob = null;
            HObject ho_RegionClosing = null, ho_RegionConnection = null;
            HObject ho_SelectedRegions1 = null, ho_RegionUnion1 = null;
            HObject ho_SelectedRegions = null, ho_ExpandRegion = null;
            HObject ho_GrayRegionUnion1 = null, ho_RegionFillUP = null;
            HObject ho_AllConnectedRegions = null, ho_RemoveRegion = null;
            HObject ho_ImageMean = null, ho_ImageGrayClose = null;
            HObject ho_ImageROIMean = null;
            HObject ho_GrayRegion = null, ho_ConnectedRegions1 = null;
            HObject ho_RegionClosing1 = null, ho_SelectRegions3 = null;
            HObject ho_SelectRegions1 = null, ho_SelectRegions2 = null;
            HObject ho_RegionTemp = null, ho_RegionTemp_Union1 = null;
            HObject ho_RegionTemp_ClosingCircle = null;
            HObject ho_RegionTemp_Connection = null;
            HObject ho_RegionRemove = null;

            // Local control variables 

            HTuple hv_Mean = new HTuple(), hv_Deviation = new HTuple();
            HTuple hv_AllHisto = new HTuple(), hv_PartAllPixel = new HTuple();
            HTuple hv_AllPixel = new HTuple(), hv_AveragePixel = new HTuple();
            HTuple hv_ExpandSelectRegionsInDegree = new HTuple();
            HTuple hv_ExpandSelectRegionsNeighborIndices = new HTuple();
            HTuple hv_SelectRegionsInDegree = new HTuple(), hv_LargeParticleDist = new HTuple();
            // Initialize local and output iconic variables 
            HOperatorSet.GenEmptyObj(out ho_LargeParticle);
            HOperatorSet.GenEmptyObj(out ho_RegionLightBlob);
            HOperatorSet.GenEmptyObj(out ho_RegionDarkBlob);
            HOperatorSet.GenEmptyObj(out ho_RegionAllBlob);
            HOperatorSet.GenEmptyObj(out ho_SelectedRegionBlob);
            HOperatorSet.GenEmptyObj(out ho_RegionClosing);
            HOperatorSet.GenEmptyObj(out ho_RegionConnection);
            HOperatorSet.GenEmptyObj(out ho_SelectedRegions1);
            HOperatorSet.GenEmptyObj(out ho_RegionUnion1);
            HOperatorSet.GenEmptyObj(out ho_SelectedRegions);
            HOperatorSet.GenEmptyObj(out ho_ExpandRegion);
            HOperatorSet.GenEmptyObj(out ho_GrayRegionUnion1);
            HOperatorSet.GenEmptyObj(out ho_RegionFillUP);
            HOperatorSet.GenEmptyObj(out ho_AllConnectedRegions);
            HOperatorSet.GenEmptyObj(out ho_RemoveRegion);
            HOperatorSet.GenEmptyObj(out ho_ImageMean);
            HOperatorSet.GenEmptyObj(out ho_ImageGrayClose);
            HOperatorSet.GenEmptyObj(out ho_ImageROIMean);
            HOperatorSet.GenEmptyObj(out ho_GrayRegion);
            HOperatorSet.GenEmptyObj(out ho_ConnectedRegions1);
            HOperatorSet.GenEmptyObj(out ho_RegionClosing1);
            HOperatorSet.GenEmptyObj(out ho_SelectRegions3);
            HOperatorSet.GenEmptyObj(out ho_SelectRegions1);
            HOperatorSet.GenEmptyObj(out ho_SelectRegions2);
            HOperatorSet.GenEmptyObj(out ho_RegionTemp);
            HOperatorSet.GenEmptyObj(out ho_RegionTemp_Union1);
            HOperatorSet.GenEmptyObj(out ho_RegionTemp_ClosingCircle);
            HOperatorSet.GenEmptyObj(out ho_RegionTemp_Connection);
            HOperatorSet.GenEmptyObj(out ho_RegionRemove);
            if ((int)(new HTuple(hv_ImageType.TupleEqual(1))) != 0)
            {
                HOperatorSet.GrayHistoAbs(ho_Image, ho_Image, 1, out hv_AllHisto);
                hv_PartAllPixel = hv_AllHisto.TupleSelectRange(1, 50).TupleSum()
                    ;
                hv_AllPixel = hv_AllHisto.TupleSelectRange(0, 250).TupleSum();
                hv_AveragePixel = (hv_PartAllPixel * 1.0) / hv_AllPixel;

                if ((int)(new HTuple(hv_ImageType.TupleEqual(1))) != 0)
                {
                    ho_ImageMean.Dispose();
                    HOperatorSet.MeanImage(ho_Image, out ho_ImageMean, 500, 500);
                    // The ROI's mean gray decides whether bright pixels are searched for: below
                    // 200, pixels of 220..255 become light candidates; at 200 or above, the light
                    // set stays empty.
                    HOperatorSet.Intensity(ho_ROI, ho_Image, out hv_Mean, out hv_Deviation);
                    if ((int)(new HTuple(hv_Mean.TupleLess(200))) != 0)
                    {
                        ho_RegionLightBlob.Dispose();
                        HOperatorSet.Threshold(ho_Image, out ho_RegionLightBlob, 220, 255);
                    }
                    else
                    {
                        ho_RegionLightBlob.Dispose();
                        HOperatorSet.GenEmptyObj(out ho_RegionLightBlob);
                    }
                    ho_RegionDarkBlob.Dispose();
                    // Dark candidates are pixels darker than the 500 by 500 local mean by at least
                    // hv_DarkThresh.
                    HOperatorSet.DynThreshold(ho_Image, ho_ImageMean, out ho_RegionDarkBlob,
                        hv_DarkThresh, "dark");
                    HObject temp1;
                    HOperatorSet.Intersection(ho_RegionDarkBlob, ho_ROI, out temp1);
                    ho_RegionDarkBlob.Dispose();
                    ho_RegionDarkBlob = temp1;
                    HObject v;
                    HOperatorSet.Intersection(ho_RegionLightBlob, ho_ROI, out v);
                    ho_RegionLightBlob.Dispose();
                    ho_RegionLightBlob = v;
                    ho_RegionAllBlob.Dispose();
                    HOperatorSet.Union2(ho_RegionDarkBlob, ho_RegionLightBlob, out ho_RegionAllBlob);

                    HOperatorSet.Connection(ho_RegionAllBlob, out ho_RegionAllBlob);

                    ho_SelectedRegionBlob.Dispose();
                    // Fragments under 10 or over 99999 pixels are dropped before the closing,
                    // while RegionAllBlob keeps every piece for the neighbour search further down.
                    HOperatorSet.SelectShape(ho_RegionAllBlob, out ho_SelectedRegionBlob,
                        "area", "and", 10, 99999);
                    ho_RegionClosing.Dispose();
                    HOperatorSet.ClosingCircle(ho_SelectedRegionBlob, out ho_RegionClosing,
                        hv_ClosingValue);

                    HOperatorSet.Connection(ho_RegionClosing, out ho_RegionClosing);

                    ho_RegionConnection.Dispose();
                    // Seeds must have area hv_MinArea..99999, circularity hv_MinCircularity..1 and
                    // anisometry 1..3; the following radius 3.5 closing smooths them before they
                    // are merged.
                    HOperatorSet.SelectShape(ho_RegionClosing, out ho_RegionConnection,
                        (((new HTuple("area")).TupleConcat("circularity")).TupleConcat("anisometry")),
                        "and", ((hv_MinArea.TupleConcat(hv_MinCircularity)).TupleConcat(1)), ((new HTuple(99999)).TupleConcat(
                        1)).TupleConcat(3));
                    ho_SelectedRegions1.Dispose();
                    HOperatorSet.ClosingCircle(ho_RegionConnection, out ho_SelectedRegions1,
                        3.5);
                    ho_RegionConnection.Dispose();
                    ho_RegionConnection = ho_SelectedRegions1;
                    ho_RegionUnion1.Dispose();
                    HOperatorSet.Union1(ho_RegionConnection, out ho_RegionUnion1);
                    ho_RegionConnection.Dispose();
                    ho_RegionConnection = ho_RegionUnion1;
                    // FindNeighbors lists the unfiltered blobs within 5 pixels of the merged
                    // seeds, and those blobs are added to the seeds so a particle keeps its nearby
                    // fragments.
                    HOperatorSet.FindNeighbors(ho_RegionConnection, ho_RegionAllBlob, 5, out hv_ExpandSelectRegionsInDegree,
                        out hv_ExpandSelectRegionsNeighborIndices);
                    ho_SelectedRegions.Dispose();
                    HOperatorSet.SelectObj(ho_RegionAllBlob, out ho_SelectedRegions, hv_ExpandSelectRegionsNeighborIndices);
                    ho_ExpandRegion.Dispose();
                    HOperatorSet.Union2(ho_RegionConnection, ho_SelectedRegions, out ho_ExpandRegion);
                    ho_RegionConnection.Dispose();
                    ho_RegionConnection = ho_ExpandRegion;
                    // General mode also adds every pixel of gray 0..100 that lies inside the ROI
                    // shrunk by a radius 100 circle.
                    if ((int)(hv_bGeneralMode) != 0)
                    {
                        ho_GrayRegionUnion1.Dispose();
                        HOperatorSet.Threshold(ho_Image, out ho_GrayRegionUnion1, 0, 100);
                        ho_GrayRegion.Dispose();
                        HOperatorSet.ErosionCircle(ho_ROI, out ho_GrayRegion, 100);
                        HObject temp2;
                        HOperatorSet.Intersection(ho_GrayRegionUnion1, ho_GrayRegion, out temp2);
                        ho_GrayRegionUnion1.Dispose();
                        ho_GrayRegionUnion1 = temp2;
                        HObject v2;
                        HOperatorSet.Union2(ho_RegionConnection, ho_GrayRegionUnion1, out v2);
                        ho_RegionConnection.Dispose();
                        ho_RegionConnection = v2;
                    }
                    HObject temp1_1;
                    HOperatorSet.Union1(ho_RegionConnection, out temp1_1);
                    ho_RegionConnection.Dispose();
                    ho_RegionConnection = temp1_1;
                    ho_RegionFillUP.Dispose();
                    // The merged result is closed with radius 15 and its holes are filled, then it
                    // is split into separate particles again.
                    HOperatorSet.ClosingCircle(ho_RegionConnection, out ho_RegionFillUP, 15);
                    ho_RegionConnection.Dispose();
                    ho_RegionConnection = ho_RegionFillUP;
                    ho_AllConnectedRegions.Dispose();
                    HOperatorSet.FillUp(ho_RegionConnection, out ho_AllConnectedRegions);
                    ho_RegionConnection.Dispose();
                    ho_RegionConnection = ho_AllConnectedRegions;
                    HObject temp1_2;
                    HOperatorSet.Connection(ho_RegionConnection, out temp1_2);
                    ho_RegionConnection.Dispose();
                    ho_RegionConnection = temp1_2;
                    ho_LargeParticle.Dispose();
                    HOperatorSet.Union1(ho_RegionConnection, out ho_LargeParticle);
                    ho_AllConnectedRegions.Dispose();
                    HOperatorSet.Connection(ho_LargeParticle, out ho_AllConnectedRegions);
                    ho_LargeParticle.Dispose();
                    ho_LargeParticle = ho_AllConnectedRegions;
                    ho_RemoveRegion.Dispose();
                    // The ROI's inner boundary is the reference line for the border-distance test.
                    HOperatorSet.Boundary(ho_ROI, out ho_RemoveRegion, "inner");
                    // When hv_IndentValue is non-zero, particles within that distance of the ROI
                    // border are removed, using the particle indices FindNeighbors reports for its
                    // second input.
                    if ((int)(new HTuple(hv_IndentValue.TupleNotEqual(0))) != 0)
                    {
                        HOperatorSet.FindNeighbors(ho_RemoveRegion, ho_LargeParticle, hv_IndentValue,
                           out hv_SelectRegionsInDegree, out hv_LargeParticleDist);
                        HObject temp1_3;
                        HOperatorSet.RemoveObj(ho_LargeParticle, out temp1_3, hv_LargeParticleDist);
                        ho_LargeParticle.Dispose();
                        ho_LargeParticle = temp1_3;
                    }
                    HObject v1;
                    // Last, only particles with anisometry from 0 up to hv_MaxAnisometry remain.
                    HOperatorSet.SelectShape(ho_LargeParticle, out v1, "anisometry",
                        "and", 0, hv_MaxAnisometry);
                    ho_LargeParticle.Dispose();
                    ho_LargeParticle = v1;
                }
                else
                {
                }
                ho_RegionLightBlob.Dispose();
                ho_RegionDarkBlob.Dispose();
                ho_RegionAllBlob.Dispose();
                ho_SelectedRegionBlob.Dispose();
                ho_RegionClosing.Dispose();
                ho_RegionConnection.Dispose();
                ho_SelectedRegions1.Dispose();
                ho_RegionUnion1.Dispose();
                ho_SelectedRegions.Dispose();
                ho_ExpandRegion.Dispose();
                ho_GrayRegionUnion1.Dispose();
                ho_RegionFillUP.Dispose();
                ho_AllConnectedRegions.Dispose();
                ho_RemoveRegion.Dispose();
                ho_ImageMean.Dispose();
                ho_ImageGrayClose.Dispose();
                ho_ImageROIMean.Dispose();
                ho_GrayRegion.Dispose();
                ho_ConnectedRegions1.Dispose();
                ho_RegionClosing1.Dispose();
                ho_SelectRegions3.Dispose();
                ho_SelectRegions1.Dispose();
                ho_SelectRegions2.Dispose();
                ho_RegionTemp.Dispose();
                ho_RegionTemp_Union1.Dispose();
                ho_RegionTemp_ClosingCircle.Dispose();
                ho_RegionTemp_Connection.Dispose();
                ho_RegionRemove.Dispose();

                hv_Mean.Dispose();
                hv_Deviation.Dispose();
                hv_AllHisto.Dispose();
                hv_PartAllPixel.Dispose();
                hv_AllPixel.Dispose();
                hv_AveragePixel.Dispose();
                hv_ExpandSelectRegionsInDegree.Dispose();
                hv_ExpandSelectRegionsNeighborIndices.Dispose();
                hv_SelectRegionsInDegree.Dispose();
                hv_LargeParticleDist.Dispose();
            }
            else
            {
                ho_RegionLightBlob.Dispose();
                // Other image types: a radius 1 median and a 3 by 3 gray closing smooth the image,
                // and a 500 by 1 mean gives a background averaged along each row only.
                HOperatorSet.MedianImage(ho_Image, out ho_RegionLightBlob, "circle", 1, "mirrored");
                ho_ImageGrayClose.Dispose();
                HOperatorSet.GrayClosingRect(ho_RegionLightBlob, out ho_ImageGrayClose, 3, 3);
                ho_ImageROIMean.Dispose();
                HOperatorSet.MeanImage(ho_ImageGrayClose, out ho_ImageROIMean, 500, 1);
                ho_RegionDarkBlob.Dispose();
                // Candidates are pixels at least 40 gray levels above that row-wise background;
                // each connected candidate also needs a maximum of 200 or more in the unsmoothed
                // image.
                HOperatorSet.DynThreshold(ho_ImageGrayClose, ho_ImageROIMean, out ho_RegionDarkBlob,
                    40, "light");
                ho_ConnectedRegions1.Dispose();
                HOperatorSet.Connection(ho_RegionDarkBlob, out ho_ConnectedRegions1);
                ho_SelectRegions3.Dispose();
                HOperatorSet.SelectGray(ho_ConnectedRegions1, ho_Image, out ho_SelectRegions3,
                    "max", "and", 200, 255);
                ho_SelectRegions1.Dispose();
                // Candidates are split by area. Those of 20 pixels or more pass, those of 4..20
                // need a maximum of at least hv_LightThresh, and those of 2..4 need a mean of at
                // least hv_LightThresh; single pixels are dropped. The ranges share their end
                // values, so a 4 or 20 pixel blob can be taken twice until the later Union1.
                HOperatorSet.SelectShape(ho_SelectRegions3, out ho_SelectRegions1, "area", "and",
                    20, 99999999);
                ho_SelectRegions2.Dispose();
                HOperatorSet.SelectShape(ho_SelectRegions3, out ho_SelectRegions2, "area", "and",
                    4, 20);
                HObject v;
                HOperatorSet.SelectGray(ho_SelectRegions2, ho_Image, out v,
                    "max", "and", hv_LightThresh, 255);
                ho_SelectRegions2.Dispose();
                ho_SelectRegions2 = v;
                ho_RegionUnion1.Dispose();
                HOperatorSet.SelectShape(ho_SelectRegions3, out ho_RegionUnion1, "area", "and",
                    2, 4);
                HObject v1;
                HOperatorSet.SelectGray(ho_RegionUnion1, ho_Image, out v1,
                    "mean", "and", hv_LightThresh, 255);
                ho_RegionUnion1.Dispose();
                ho_RegionUnion1 = v1;
                ho_SelectRegions3.Dispose();
                HOperatorSet.GenEmptyObj(out ho_SelectRegions3);
                ho_SelectRegions3.Dispose();
                HOperatorSet.ConcatObj(ho_SelectRegions1, ho_SelectRegions2, out ho_SelectRegions3
                    );
                ho_RegionClosing.Dispose();
                HOperatorSet.ConcatObj(ho_SelectRegions3, ho_RegionUnion1, out ho_RegionClosing
                    );
                ho_SelectRegions3.Dispose();
                ho_SelectRegions3 = ho_RegionClosing;
                ho_SelectRegions1.Dispose();
                // All selected candidates are clipped to the ROI and merged into one region before
                // the optional closing and hole filling.
                HOperatorSet.Intersection(ho_SelectRegions3, ho_ROI, out ho_SelectRegions1);
                ho_SelectRegions3.Dispose();
                ho_SelectRegions3 = ho_SelectRegions1;

                ho_ConnectedRegions1.Dispose();
                HOperatorSet.Union1(ho_SelectRegions3, out ho_ConnectedRegions1);
                ho_SelectRegions3.Dispose();
                ho_SelectRegions3 = ho_ConnectedRegions1;
                ho_SelectRegions1.Dispose();
                HOperatorSet.Intersection(ho_SelectRegions3, ho_ROI, out ho_SelectRegions1);
                ho_SelectRegions3.Dispose();
                ho_SelectRegions3 = ho_SelectRegions1;
                HObject v2;
                HOperatorSet.Connection(ho_SelectRegions3, out v2);
                ho_SelectRegions3.Dispose();
                ho_SelectRegions3 = v2;
                HObject v3;
                HOperatorSet.Union1(ho_SelectRegions3, out v3);
                ho_SelectRegions3.Dispose();
                ho_SelectRegions3 = v3;

                // A closing with radius hv_ClosingValue joins nearby candidates; a value of 0
                // skips it.
                if ((int)(new HTuple(hv_ClosingValue.TupleNotEqual(0))) != 0)
                {
                    HObject v4;
                    HOperatorSet.ClosingCircle(ho_SelectRegions3, out v4, hv_ClosingValue);
                    ho_SelectRegions3.Dispose();
                    ho_SelectRegions3 = v4;
                }
                HObject v5;
                HOperatorSet.FillUp(ho_SelectRegions3, out v5);
                ho_SelectRegions3.Dispose();
                ho_SelectRegions3 = v5;
                HObject v6;
                HOperatorSet.Connection(ho_SelectRegions3, out v6);
                ho_SelectRegions3.Dispose();
                ho_SelectRegions3 = v6;
                ho_SelectRegions2.Dispose();
                // Shape filter: area from hv_MinArea up to 999009999, anisometry
                // 0..hv_MaxAnisometry and circularity hv_MinCircularity..1.
                HOperatorSet.SelectShape(ho_SelectRegions3, out ho_SelectRegions2, (new HTuple("area")).TupleConcat(
                    "anisometry").TupleConcat("circularity"), "and", hv_MinArea.TupleConcat(
                    0).TupleConcat(hv_MinCircularity), (new HTuple(999009999)).TupleConcat(
                    hv_MaxAnisometry).TupleConcat(1));
                ho_SelectRegions1.Dispose();
                // Blobs of 5000 pixels or more are kept whatever their shape, on top of the blobs
                // that pass the shape filter, even when none of those does.
                HOperatorSet.SelectShape(ho_SelectRegions3, out ho_SelectRegions1, "area", "and",
                    5000, 999009999);
                ho_LargeParticle.Dispose();
                HOperatorSet.ConcatObj(ho_SelectRegions2, ho_SelectRegions1, out ho_LargeParticle
                    );
                ho_RegionLightBlob.Dispose();
                // Connection over the concatenated sets yields separate components; a blob that
                // passed both selections is present twice until the Union1 at the end.
                HOperatorSet.Connection(ho_LargeParticle, out ho_RegionLightBlob);
                ho_LargeParticle.Dispose();
                ho_LargeParticle = ho_RegionLightBlob;
                ho_RegionRemove.Dispose();
                HOperatorSet.Boundary(ho_ROI, out ho_RegionRemove, "inner");
                if ((int)(new HTuple(hv_IndentValue.TupleNotEqual(0))) != 0)
                {
                    HOperatorSet.FindNeighbors(ho_RegionRemove, ho_LargeParticle, hv_IndentValue,
                        out hv_SelectRegionsInDegree, out hv_LargeParticleDist);
                    ho_ConnectedRegions1.Dispose();
                    HOperatorSet.RemoveObj(ho_LargeParticle, out ho_ConnectedRegions1, hv_LargeParticleDist);
                    ho_LargeParticle.Dispose();
                    ho_LargeParticle = ho_ConnectedRegions1;
                }
                // General mode closes the merged particles with radius 55. It adds closed areas of
                // 1500..99999 pixels whose mean gray is 50..255 and deviation 0..60, then merges
                // them with the particles found so far.
                if ((int)(hv_bGeneralMode) != 0)
                {
                    ho_RegionTemp.Dispose();
                    HOperatorSet.Union1(ho_LargeParticle, out ho_RegionTemp);
                    ho_RegionTemp_ClosingCircle.Dispose();
                    HOperatorSet.ClosingCircle(ho_RegionTemp, out ho_RegionTemp_ClosingCircle, 55);
                    ho_RegionClosing1.Dispose();
                    HOperatorSet.Connection(ho_RegionTemp_ClosingCircle, out ho_RegionClosing1);
                    ho_RegionTemp_ClosingCircle.Dispose();
                    ho_RegionTemp_ClosingCircle = ho_RegionClosing1;
                    ho_ExpandRegion.Dispose();
                    HOperatorSet.SelectGray(ho_RegionTemp_ClosingCircle, ho_Image, out ho_ExpandRegion
                        , (new HTuple("mean")).TupleConcat("deviation"), "and", (new HTuple(50)).TupleConcat(
                        0), (new HTuple(255)).TupleConcat(60));
                    ho_RegionTemp_ClosingCircle.Dispose();
                    ho_RegionTemp_ClosingCircle = ho_ExpandRegion;
                    HObject v7;
                    HOperatorSet.SelectShape(ho_RegionTemp_ClosingCircle, out v7, "area",
                        "and", 1500, 99999);
                    ho_RegionTemp_ClosingCircle.Dispose();
                    ho_RegionTemp_ClosingCircle = v7;
                    ho_ExpandRegion.Dispose();
                    HOperatorSet.Union2(ho_RegionTemp_ClosingCircle, ho_LargeParticle, out ho_ExpandRegion
                        );
                    ho_LargeParticle.Dispose();
                    ho_LargeParticle = ho_ExpandRegion;
                }
                ho_RegionTemp_Union1.Dispose();
                // The final union and connection merge overlapping or duplicated pieces so each
                // particle comes back once as its own region.
                HOperatorSet.Union1(ho_LargeParticle, out ho_RegionTemp_Union1);
                ho_LargeParticle.Dispose();
                ho_LargeParticle = ho_RegionTemp_Union1;
                ho_RegionTemp_Connection.Dispose();
                HOperatorSet.Connection(ho_LargeParticle, out ho_RegionTemp_Connection);
                ho_LargeParticle.Dispose();
                ho_LargeParticle = ho_RegionTemp_Connection;
            }
        }

        #endregion

        #region Log

        /// <summary>
        /// 寫日誌
        /// </summary>
        /// <param name="strLog">消息</param>
        public static void WriteLog(string strLog, bool bWithTime = true)
        {
            // Logs go to a Log_PWAlg folder under the process's current directory, created when
            // missing, so the location moves with that directory.
            String strPath = System.Environment.CurrentDirectory;
            string strLogDir = string.Format(@"{0}\Log_PWAlg\", strPath);
            if (!Directory.Exists(strLogDir))
            {
                Directory.CreateDirectory(strLogDir);
            }
            // The culture's short date, with slashes turned into underscores, names the file, so
            // each day gets one file that every call appends to; other separators are kept as they
            // are.
            string strDateTime = DateTime.Now.ToShortDateString();
            strDateTime = strDateTime.Replace("/", "_");
            string FilePath = string.Format(@"{0}Log_PWAlg_{1}.text", strLogDir, strDateTime);
            // FileMode.Append creates the file when it is missing and positions writes at its end.
            FileStream fs = new FileStream(FilePath, FileMode.Append);
            StreamWriter sw = new StreamWriter(fs);

            // With bWithTime the line is prefixed by the long time string and "--"; both forms end
            // in CR LF.
            if(bWithTime)
            {
                string strTime = DateTime.Now.ToLongTimeString();
                string strWrite = string.Format("{0}--{1}\r\n", strTime, strLog);
                sw.Write(strWrite);
            }else
            {
                string strWrite = string.Format("{0}\r\n", strLog);
                sw.Write(strWrite);
            }

            sw.Flush();
            sw.Close();
            fs.Close();
        }

        /// <summary>
        /// Times the section that just ended. tEnd1 minus tStart1, in seconds, goes to the debug
        /// output tagged with row, column and section name. tStart1 is then reset, so the next call
        /// times the following section, e.g. start 12.50 and end 12.73 log 0.23.
        /// </summary>
        public static void LogTimeMessage(int nRow, int nCol, string strSection, ref HTuple tStart1, ref HTuple tEnd1)
        {
            HOperatorSet.CountSeconds(out tEnd1);
            
            HTuple tSub = tEnd1 - tStart1;
            string strMsg = string.Format("-------{0}-{1}:{2} {3}\r\n", nRow, nCol, strSection, tSub.D);
            Debug.Write(strMsg);

            HOperatorSet.CountSeconds(out tStart1);
        }
        #endregion

        /// <summary>
        /// Forces a full collection and waits for pending finalizers, so objects that were never
        /// disposed can release their resources, then asks Windows to trim the working set of this
        /// process.
        /// </summary>
        public static void ClearMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
        }
        /// <summary>
        /// Pairs regions of ho_ROI1 with regions of ho_ROI2 that overlap them. The overlap of the
        /// two sets is split into contact patches, and each side is mapped to patch numbers by
        /// GenInternalMapping. hv_Idx1[k] and hv_Idx2[k] are then the 1-based indices of an ROI1
        /// region and the ROI2 region sharing one patch. With dNDistance above 0, ROI1 is first
        /// grown by that radius so near misses count.
        /// </summary>
        public static void GenInterSectionMappingIdxs(HObject ho_ROI1, HObject ho_ROI2, double dNDistance,
            out HTuple hv_Idx1, out HTuple hv_Idx2)
        {
            // Local iconic variables 

            HObject ho_Intersection, ho_InterUnion, ho_ConnectedRegions1;

            // Local control variables 

            HTuple hv_start2single = new HTuple();
            HTuple hv_startlen = new HTuple(), hv_startret = new HTuple();
            HTuple hv_startfrom = new HTuple(), hv_Sorting = new HTuple();
            // Initialize local and output iconic variables 
            HOperatorSet.GenEmptyObj(out ho_Intersection);
            HOperatorSet.GenEmptyObj(out ho_InterUnion);
            HOperatorSet.GenEmptyObj(out ho_ConnectedRegions1);
            if (dNDistance > 0)
            {
                // The dilation rebinds only the local parameter and leaves the caller's ho_ROI1 as
                // it was, which is why the grown copy is disposed at the end in this case only.
                HOperatorSet.DilationCircle(ho_ROI1, out ho_ROI1, new HTuple(dNDistance));
            }

            // The overlap of ROI1 and ROI2 is merged by Union1 and split by Connection into
            // separate connected patches, no matter which regions produced them.
            HOperatorSet.Intersection(ho_ROI1, ho_ROI2, out ho_Intersection);
            HOperatorSet.Union1(ho_Intersection, out ho_InterUnion);
            HOperatorSet.Connection(ho_InterUnion, out ho_ConnectedRegions1);
            // Patches are numbered by their first point, top to bottom then left to right; these
            // numbers are what both mappings refer to.
            HOperatorSet.SortRegion(ho_ConnectedRegions1, out ho_ConnectedRegions1, "first_point",
            "true", "row");
            // ROI1's mapping gives its region indices (startfrom, returned as hv_Idx1) and their
            // patch numbers (startret), which drive the lookup into ROI2's mapping.
            GenInternalMapping(ho_ROI1, ho_ConnectedRegions1, out hv_startfrom, out hv_startret);
            GenInternalMapping(ho_ROI2, ho_ConnectedRegions1, out hv_start2single, out hv_Sorting);
            // Sorting ROI2's mapping by patch number puts patch p at position p-1, so selecting
            // with ROI1's patch numbers minus 1 yields the matching ROI2 index. This holds when
            // each patch appears exactly once in ROI2's mapping.
            hv_startlen = hv_Sorting.TupleSortIndex();

            hv_Sorting = hv_Sorting.TupleSelect(hv_startlen);
            hv_start2single = hv_start2single.TupleSelect(hv_startlen);
            hv_startlen = hv_start2single.TupleSelect(hv_startret - 1);
            hv_Idx1 = hv_startfrom;
            hv_Idx2 = hv_startlen;
            
            if (dNDistance > 0)
                ho_ROI1.Dispose();
            ho_Intersection.Dispose();
            ho_InterUnion.Dispose();
            ho_ConnectedRegions1.Dispose();
            hv_start2single.Dispose();
            hv_startret.Dispose();
            hv_Sorting.Dispose();
        }

        /// <summary>
        /// For each region of hoROI0 that overlaps the patches in hoROI1, hvSIdx0 lists its 1-based
        /// index once per separate piece of overlap. hvSIdx1 gives the 1-based patch number of that
        /// piece, and both are ordered by the hoROI0 index. Pieces are matched to patches by
        /// centroid; a piece without an exact match is assigned to an adjacent patch.
        /// </summary>
        private static void GenInternalMapping(HObject hoROI0, HObject hoROI1, out HTuple hvSIdx0, out HTuple hvSIdx1)
        {
            HObject hoIntersection;
            HOperatorSet.Intersection(hoROI0, hoROI1, out hoIntersection);
            HObject hoInter1Only, hoInter2Union, hoInter2Union1;
            HTuple num;
            // connect_num counts the separate pieces in each region's overlap; a count of 0 means
            // no overlap, and such regions appear in neither output.
            HOperatorSet.RegionFeatures(hoIntersection, "connect_num", out num);
            HTuple connectEqual1 = (num.TupleEqualElem(1)).TupleFind(1) + 1;
            HTuple connectGreater1 = (num.TupleGreaterElem(1)).TupleFind(1) + 1;
            // TupleFind gives -1 when nothing matches, which becomes 0 after adding 1; that case
            // becomes an empty tuple so SelectObj selects nothing.
            connectEqual1 = (connectEqual1.Length == 0 || connectEqual1.L == 0)
                ? new HTuple()
                : connectEqual1;
            connectGreater1 = (connectGreater1.Length == 0 || connectGreater1.L == 0)
                ? new HTuple()
                : connectGreater1;
            HOperatorSet.SelectObj(hoIntersection, out hoInter1Only, connectEqual1);
            HOperatorSet.SelectObj(hoIntersection, out hoInter2Union1, connectGreater1);

            HOperatorSet.Connection(hoInter2Union1, out hoInter2Union1);
            // Single-piece overlaps come first, followed by the pieces of multi-piece overlaps;
            // Nums below is built in the same order, so entry k names the hoROI0 region of piece
            // k.
            HOperatorSet.ConcatObj(hoInter1Only, hoInter2Union1, out hoInter2Union);

            var aNum = new List<long>();
            if (connectEqual1.Length > 0)
                aNum.AddRange(connectEqual1.LArr);
            for (int i = 0; i < connectGreater1.Length; i++)
            {
                // TupleGenConst repeats the region index once per piece, e.g. region 4 with 3
                // pieces adds 4, 4, 4.
                aNum.AddRange(HTuple.TupleGenConst(num.DArr[(int)(connectGreater1[i] - 1)], connectGreater1[i]).LArr);
            }

            HTuple Nums = aNum.ToArray();

            HTuple selectRows, selectCols;
            HOperatorSet.RegionFeatures(hoInter2Union, "row", out selectRows);
            HOperatorSet.RegionFeatures(hoInter2Union, "column", out selectCols);

            HTuple draingRows, draingCols;
            // The patches get the same centroid key as the pieces, so a piece covering exactly the
            // pixels of a whole patch gets an identical key.
            HOperatorSet.RegionFeatures(hoROI1, "row", out draingRows);
            HOperatorSet.RegionFeatures(hoROI1, "column", out draingCols);

            // Each centroid becomes one sortable key, row * 100000 + column, e.g. row 120.5 and
            // column 340.25 give 12050340.25. The key orders by row, then column, while columns
            // stay below 100000.
            var rowselectvalues = selectRows * 100000 + selectCols;
            var rowdrainvalues = draingRows * 100000 + draingCols;
            // SortIdx holds the 1-based initial positions of the pieces in ascending key order.
            var SortIdx = rowselectvalues.TupleSortIndex()+1;
            var rowselectvalueSort = rowselectvalues.TupleSort();

            var aDrainIdx = new List<long>();
            int pI0 = 0;

            // Walks the sorted piece keys against the patch keys with one pointer that advances by
            // at most one per mismatch. An equal key records the 0-based patch position, and
            // anything else records -1, marking the piece for the adjacency search below.
            for (int i = 0; i < rowselectvalueSort.Length; i++)
            {
                if (rowselectvalueSort.DArr[i] == rowdrainvalues.DArr[pI0])
                {
                    aDrainIdx.Add(pI0);
                }
                else
                {
                    if (pI0 < rowdrainvalues.Length - 1)
                        ++pI0;
                    if (rowselectvalueSort.DArr[i] == rowdrainvalues.DArr[pI0])
                    {
                        aDrainIdx.Add(pI0);
                    }
                    else
                    {
                        aDrainIdx.Add(-1);
                    }
                }
            }

            var drainIdx = aDrainIdx.ToArray();
            // selDrainIdx lists the sorted positions that got -1; TupleFind returns -1 when there
            // are none, and the test below then skips the search.
            var selDrainIdx = ((new HTuple(drainIdx)).TupleEqualElem(-1)).TupleFind(1);
            if (selDrainIdx.Length != 0 && selDrainIdx.L != -1)
            {
                // Mapping those sorted positions through SortIdx gives the 1-based object numbers
                // of the unmatched pieces in hoInter2Union.
                var ids = SortIdx.TupleSelect(selDrainIdx);

                HObject regionTemp;
                HOperatorSet.SelectObj(hoInter2Union, out regionTemp, ids);

                HObject regionUnion;
                HOperatorSet.Union1(regionTemp, out regionUnion);

                HTuple indices, indices1;
                // Patches within distance 1 of any unmatched piece are gathered once, so each
                // piece is then searched only among these candidates.
                HOperatorSet.FindNeighbors(regionUnion, hoROI1, 1, out indices, out indices1);

                HObject ROIselected;
                HOperatorSet.SelectObj(hoROI1, out ROIselected, indices1);

                for (int i = 0; i < selDrainIdx.Length; i++)
                {
                    HObject selectedRegion;
                    HOperatorSet.SelectObj(regionTemp, out selectedRegion, i + 1);
                    HTuple indices1_1, indices1_2;
                    HOperatorSet.FindNeighbors(selectedRegion, ROIselected, 1, out indices1_1, out indices1_2);
                    // The first candidate next to piece i is taken. Its position in ROIselected is
                    // mapped back through indices1 to a patch number and stored 0-based like the
                    // direct matches.
                    drainIdx[selDrainIdx.LArr[i]] = (long)(indices1[indices1_2.L - 1] - 1);
                    selectedRegion.Dispose();
                }

                ROIselected.Dispose();
                regionTemp.Dispose();
                regionUnion.Dispose();
            }

            // Adding 1 makes all patch positions 1-based; they are still in key order.
            HTuple hvDrainIdx = (new HTuple(drainIdx)) + 1;

            // The sort index of SortIdx is its inverse permutation, so Nums1 puts the patch
            // numbers back into the initial piece order that Nums follows.
            var SortIdx1 = SortIdx.TupleSortIndex();
            var Nums1 = hvDrainIdx.TupleSelect(SortIdx1);

            // Both outputs are reordered together by the hoROI0 index, keeping each piece's region
            // and patch number side by side.
            SortIdx1 = Nums.TupleSortIndex();
            hvSIdx0 = (new HTuple(Nums)).TupleSelect(SortIdx1);
            hvSIdx1 = (new HTuple(Nums1)).TupleSelect(SortIdx1);

            hoIntersection.Dispose();
            hoInter1Only.Dispose();
            hoInter2Union.Dispose();
            hoInter2Union1.Dispose();
        }
    }
}
