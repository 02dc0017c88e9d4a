using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DALSA.SaperaProcessing.CPro;
using HalconDotNet;
using NORNERIO.Define.PSS;

namespace NORNERIO.Algo
{
    public class CameraTools
    {
        /// <summary>
        /// A new image: each operation in turn with its size over a size x size square, "Dilate" the
        /// maximum, "Erode" the minimum, "Open" erode then dilate, "Close" dilate then erode. A
        /// size below 2 leaves that step out; the input stays as it was.
        /// </summary>
        public static CProImage BinaryMorphology(CProImage imgBin, List<string> lsOperations, List<int> lsSizes)
        {
            int nWidth = imgBin.Width, nHeight = imgBin.Height;
            byte[] aPix = new byte[nWidth * nHeight];
            Marshal.Copy(imgBin.GetData(), aPix, 0, aPix.Length);
            for (int i = 0; i < lsOperations.Count; i++)
            {
                int nSize = lsSizes[i];
                if (nSize < 2)
                    continue;
                switch (lsOperations[i])
                {
                    case "Dilate": aPix = Rank(aPix, nWidth, nHeight, nSize, true); break;
                    case "Erode": aPix = Rank(aPix, nWidth, nHeight, nSize, false); break;
                    case "Open": aPix = Rank(Rank(aPix, nWidth, nHeight, nSize, false), nWidth, nHeight, nSize, true); break;
                    case "Close": aPix = Rank(Rank(aPix, nWidth, nHeight, nSize, true), nWidth, nHeight, nSize, false); break;
                }
            }
            CProImage imgOut = new CProImage(nWidth, nHeight, CProData.FormatEnum.FormatUnsignedInt8);
            Marshal.Copy(aPix, 0, imgOut.GetData(), aPix.Length);
            return imgOut;
        }

        /// <summary>
        /// Maximum or minimum over the square, along the rows and then along the columns; the
        /// maximum takes the mirrored square so that Open and Close keep things in place.
        /// </summary>
        private static byte[] Rank(byte[] aPix, int nWidth, int nHeight, int nSize, bool bMax)
        {
            int nBefore = bMax ? (nSize - 1) / 2 : nSize / 2, nAfter = nSize - 1 - nBefore;
            byte[] aRows = new byte[aPix.Length], aOut = new byte[aPix.Length];
            for (int r = 0; r < nHeight; r++)
                Rank1D(aPix, aRows, r * nWidth, 1, nWidth, nBefore, nAfter, bMax);
            for (int c = 0; c < nWidth; c++)
                Rank1D(aRows, aOut, c, nWidth, nHeight, nBefore, nAfter, bMax);
            return aOut;
        }

        private static void Rank1D(byte[] aSrc, byte[] aDst, int nStart, int nStride, int n, int nBefore, int nAfter, bool bMax)
        {
            for (int i = 0; i < n; i++)
            {
                byte v = aSrc[nStart + i * nStride];
                for (int k = Math.Max(0, i - nBefore); k <= Math.Min(n - 1, i + nAfter); k++)
                    v = bMax ? Math.Max(v, aSrc[nStart + k * nStride]) : Math.Min(v, aSrc[nStart + k * nStride]);
                aDst[nStart + i * nStride] = v;
            }
        }

        /// <summary>
        /// The 8-connected groups of 255 pixels in imgBin as blobs, light when their mean in imgGray
        /// is above the whole image's mean, else dark. Global positions add the tile offsets; with a
        /// global mask a blob is kept when its centre lies within its row's X1..X2 widened by
        /// iEdgeExtendSize. The area range applies when iMinArea is below iMaxArea. While there are
        /// more blobs than iDirtyMaxBlobNum (above 0), up to iDirtyMaxTryCount times, the binary
        /// image is dilated by iDirtyTryDilateSize and the blobs are found again.
        /// </summary>
        public static void BlobAnalysis(int iRow, int iCol, CProImage imgBin, CProImage imgGray, CProImage imgDelta,
            MaskItem[] aGlobalMask, int iOffsetX, int iOffsetY, int iMinArea, int iMaxArea, int iEdgeExtendSize,
            out List<BlobInfoNew> lsBlobLight, out List<BlobInfoNew> lsBlobDark,
            int iDirtyMaxTryCount, int iDirtyMaxBlobNum, int iDirtyTryDilateSize)
        {
            HObject hBlobs = FindBlobs(imgBin);
            HTuple hvCount;
            HOperatorSet.CountObj(hBlobs, out hvCount);
            CProImage imgDirty = imgBin;
            for (int nTry = 0; iDirtyMaxBlobNum > 0 && hvCount.L > iDirtyMaxBlobNum && nTry < iDirtyMaxTryCount; nTry++)
            {
                CProImage imgDilated = BinaryMorphology(imgDirty, new List<string> { "Dilate" }, new List<int> { iDirtyTryDilateSize });
                if (imgDirty != imgBin)
                    imgDirty.Dispose();
                imgDirty = imgDilated;
                hBlobs = FindBlobs(imgDirty);
                HOperatorSet.CountObj(hBlobs, out hvCount);
            }
            if (imgDirty != imgBin)
                imgDirty.Dispose();
            if (iMinArea < iMaxArea)
                HOperatorSet.SelectShape(hBlobs, out hBlobs, "area", "and", iMinArea, iMaxArea);

            HObject hGray, hDelta;
            Convert_Sapera_Halcon.CProImage2HalconImage(imgGray, out hGray);
            Convert_Sapera_Halcon.CProImage2HalconImage(imgDelta, out hDelta);
            HTuple hvArea, hvRow, hvCol, hvWidth, hvHeight, hvGray, hvDelta, hvImageMean, hvImageDeviation;
            HOperatorSet.RegionFeatures(hBlobs, "area", out hvArea);
            HOperatorSet.RegionFeatures(hBlobs, "row", out hvRow);
            HOperatorSet.RegionFeatures(hBlobs, "column", out hvCol);
            HOperatorSet.RegionFeatures(hBlobs, "width", out hvWidth);
            HOperatorSet.RegionFeatures(hBlobs, "height", out hvHeight);
            HOperatorSet.GrayFeatures(hBlobs, hGray, "mean", out hvGray);
            HOperatorSet.GrayFeatures(hBlobs, hDelta, "mean", out hvDelta);
            HOperatorSet.Intensity(hGray, hGray, out hvImageMean, out hvImageDeviation);

            lsBlobLight = new List<BlobInfoNew>();
            lsBlobDark = new List<BlobInfoNew>();
            for (int i = 0; i < hvArea.Length; i++)
            {
                BlobInfoNew blob = new BlobInfoNew
                {
                    nRow = iRow,
                    nCol = iCol,
                    X = hvCol.DArr[i] + iOffsetX,
                    Y = hvRow.DArr[i] + iOffsetY,
                    Width = (int)hvWidth.LArr[i],
                    Height = (int)hvHeight.LArr[i],
                    Area = (int)hvArea.LArr[i],
                    Gray = hvGray.DArr[i],
                    Delta = hvDelta.DArr[i],
                };
                if (aGlobalMask != null)
                {
                    int nY = (int)Math.Round(blob.Y);
                    if (nY < 0 || nY >= aGlobalMask.Length
                        || blob.X < aGlobalMask[nY].X1 - iEdgeExtendSize || blob.X > aGlobalMask[nY].X2 + iEdgeExtendSize)
                        continue;
                }
                if (blob.Gray > hvImageMean.D)
                    lsBlobLight.Add(blob);
                else
                    lsBlobDark.Add(blob);
            }
        }

        private static HObject FindBlobs(CProImage imgBin)
        {
            HObject hBin, hRegion, hBlobs;
            Convert_Sapera_Halcon.CProImage2HalconImage(imgBin, out hBin);
            HOperatorSet.Threshold(hBin, out hRegion, 255, 255);
            HOperatorSet.Connection(hRegion, out hBlobs);
            return hBlobs;
        }
    }
}
