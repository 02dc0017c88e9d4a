// Stand-in for HALCON's HalconDotNet.HOperatorSet (MVTec HALCON is not available here): only the
// operators that the project's code calls, written from what their callers need, in plain C#.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace HalconDotNet
{
    public static class HOperatorSet
    {
        #region helpers

        private static HObject Objs(IEnumerable<object> objs) { return new HObject(objs.ToArray()); }
        private static HTuple Longs(IEnumerable<long> values) { return new HTuple(values.ToArray()); }
        private static HTuple Doubles(IEnumerable<double> values) { return new HTuple(values.ToArray()); }
        private static string[] Strings(HTuple t) { return t.m_aValues.Select(v => v.ToString()).ToArray(); }
        private static double At(HTuple t, int i) { return t.DArr[t.Length == 1 ? 0 : i]; }

        /// <summary>Each image mapped to a new image of the same size, pixel by pixel.</summary>
        private static HObject PerImage(HObject images, Func<ImageData, ImageData> fMap)
        {
            return Objs(images.m_aObjs.Select(o => fMap((ImageData)o)));
        }

        private static ImageData Pixels(ImageData im, Func<int, double> fValue)
        {
            var res = new ImageData(im.W, im.H);
            for (int i = 0; i < res.Pix.Length; i++)
                res.Pix[i] = (byte)Math.Max(0, Math.Min(255, Math.Round(fValue(i))));
            return res;
        }

        /// <summary>The image's pixels that pass the test, as one region.</summary>
        private static RegionData Where(ImageData im, Func<int, bool> fTest)
        {
            var ls = new List<Run>();
            for (int r = 0; r < im.H; r++)
            {
                for (int c = 0; c < im.W; c++)
                {
                    if (!fTest(r * im.W + c)) continue;
                    int c0 = c;
                    while (c + 1 < im.W && fTest(r * im.W + c + 1)) c++;
                    ls.Add(new Run(r, c0, c));
                }
            }
            return new RegionData(ls);
        }

        /// <summary>Sliding minimum or maximum over a height x width window, clipped to the image.</summary>
        private static ImageData Rank(ImageData im, int nHeight, int nWidth, bool bMax, bool bReflect)
        {
            ImageData tmp = new ImageData(im.W, im.H), res = new ImageData(im.W, im.H);
            var aQueue = new int[Math.Max(im.W, im.H)];
            for (int r = 0; r < im.H; r++)
                Rank1D(im.Pix, tmp.Pix, r * im.W, 1, im.W, nWidth, bMax, bReflect, aQueue);
            for (int c = 0; c < im.W; c++)
                Rank1D(tmp.Pix, res.Pix, c, im.W, im.H, nHeight, bMax, bReflect, aQueue);
            return res;
        }

        private static void Rank1D(byte[] src, byte[] dst, int nStart, int nStride, int n, int nSize, bool bMax,
            bool bReflect, int[] aQueue)
        {
            int nLo = bReflect ? (nSize - 1) / 2 : nSize / 2, nHi = nSize - 1 - nLo;
            int nHead = 0, nTail = 0, nNext = 0;
            for (int x = 0; x < n; x++)
            {
                for (; nNext <= Math.Min(n - 1, x + nHi); nNext++)
                {
                    byte v = src[nStart + nNext * nStride];
                    while (nTail > nHead && (bMax ? src[nStart + aQueue[nTail - 1] * nStride] <= v
                                                  : src[nStart + aQueue[nTail - 1] * nStride] >= v))
                        nTail--;
                    aQueue[nTail++] = nNext;
                }
                while (aQueue[nHead] < x - nLo) nHead++;
                dst[nStart + x * nStride] = src[nStart + aQueue[nHead] * nStride];
            }
        }

        private static ImageData Closing(ImageData im, int nHeight, int nWidth)
        {
            return Rank(Rank(im, nHeight, nWidth, true, false), nHeight, nWidth, false, true);
        }

        private static double GrayStat(double[] aValues, string sFeature)
        {
            if (aValues.Length == 0) return 0;
            double dMean = aValues.Average();
            switch (sFeature)
            {
                case "mean": return dMean;
                case "deviation": return Math.Sqrt(aValues.Sum(v => (v - dMean) * (v - dMean)) / aValues.Length);
                case "max": return aValues.Max();
            }
            throw new ArgumentException("feature not supported: " + sFeature);
        }

        private static object ShapeFeature(RegionData region, string sFeature)
        {
            double d = region.Feature(sFeature);
            return sFeature == "area" || sFeature == "connect_num" || sFeature == "width" || sFeature == "height"
                ? (object)(long)d : d;
        }

        /// <summary>Keeps the regions whose every value lies in its [min, max].</summary>
        private static HObject SelectBy(HObject regions, HTuple features, HTuple min, HTuple max,
            Func<RegionData, string, double> fValue)
        {
            string[] aFeatures = Strings(features);
            return Objs(regions.Regions.Where(r => Enumerable.Range(0, aFeatures.Length)
                .All(i => { double v = fValue(r, aFeatures[i]); return v >= At(min, i) && v <= At(max, i); })));
        }

        private static HObject Morph(HObject regions, Func<RegionData, RegionData> fMap)
        {
            return Objs(regions.Regions.Select(fMap));
        }

        #endregion

        #region images

        public static void GenImage1(out HObject image, HTuple type, HTuple width, HTuple height, HTuple pixelPointer)
        {
            // The type argument is ignored and the data is always read as one byte per pixel,
            // whereas HALCON also builds images of other pixel types.
            var im = new ImageData((int)width.L, (int)height.L);
            Marshal.Copy(new IntPtr(pixelPointer.L), im.Pix, 0, im.Pix.Length);
            image = new HObject(im);
        }

        public static void Threshold(HObject image, out HObject region, HTuple minGray, HTuple maxGray)
        {
            double dMin = minGray.D, dMax = maxGray.D;
            region = Objs(image.m_aObjs.Select(o =>
            {
                var im = (ImageData)o;
                return Where(im, i => im.Pix[i] >= dMin && im.Pix[i] <= dMax);
            }));
        }

        public static void DynThreshold(HObject origImage, HObject thresholdImage, out HObject regionDynThresh,
            HTuple offset, HTuple lightDark)
        {
            ImageData im = origImage.Image, thr = thresholdImage.Image;
            double dOffset = offset.D;
            // Any lightDark other than "light" acts as "dark" here, whereas HALCON also knows
            // "equal" and "not_equal".
            regionDynThresh = lightDark.m_aValues[0].ToString() == "light"
                ? new HObject(Where(im, i => im.Pix[i] >= thr.Pix[i] + dOffset))
                : new HObject(Where(im, i => im.Pix[i] <= thr.Pix[i] - dOffset));
        }

        public static void MeanImage(HObject image, out HObject imageMean, HTuple maskWidth, HTuple maskHeight)
        {
            int nW = (int)maskWidth.L, nH = (int)maskHeight.L;
            imageMean = PerImage(image, im =>
            {
                // Summed-area table, one row and one column larger than the image.
                var aSum = new long[(im.W + 1) * (im.H + 1)];
                for (int r = 0; r < im.H; r++)
                    for (int c = 0; c < im.W; c++)
                        aSum[(r + 1) * (im.W + 1) + c + 1] = im.Pix[r * im.W + c] + aSum[r * (im.W + 1) + c + 1]
                            + aSum[(r + 1) * (im.W + 1) + c] - aSum[r * (im.W + 1) + c];
                return Pixels(im, i =>
                {
                    int r = i / im.W, c = i % im.W;
                    // Near the border this stub averages over the window clipped to the image,
                    // whereas HALCON mirrors the gray values there.
                    int r0 = Math.Max(0, r - nH / 2), r1 = Math.Min(im.H, r + (nH - 1) / 2 + 1);
                    int c0 = Math.Max(0, c - nW / 2), c1 = Math.Min(im.W, c + (nW - 1) / 2 + 1);
                    long s = aSum[r1 * (im.W + 1) + c1] - aSum[r0 * (im.W + 1) + c1] - aSum[r1 * (im.W + 1) + c0]
                        + aSum[r0 * (im.W + 1) + c0];
                    return (double)s / ((r1 - r0) * (c1 - c0));
                });
            });
        }

        public static void MedianImage(HObject image, out HObject imageMedian, HTuple maskType, HTuple radius,
            HTuple margin)
        {
            // maskType and margin are ignored, so the mask is always a disc and the border always
            // mirrored. HALCON also takes a square mask and other margin modes, such as a fixed
            // gray value.
            Run[] aDisc = RegionData.Disc(radius.D);
            imageMedian = PerImage(image, im => Pixels(im, i =>
            {
                int r = i / im.W, c = i % im.W;
                var ls = new List<byte>();
                foreach (Run e in aDisc)
                    for (int dx = e.A; dx <= e.B; dx++)
                        ls.Add(im.Pix[Mirror(r + e.R, im.H) * im.W + Mirror(c + dx, im.W)]);
                ls.Sort();
                return ls[ls.Count / 2];
            }));
        }

        private static int Mirror(int i, int n)
        {
            if (i < 0) i = -i;
            if (i >= n) i = 2 * n - 2 - i;
            return Math.Max(0, Math.Min(n - 1, i));
        }

        public static void GrayOpeningShape(HObject image, out HObject imageOpening, HTuple maskHeight,
            HTuple maskWidth, HTuple maskShape)
        {
            int nH = (int)maskHeight.L, nW = (int)maskWidth.L;
            // maskShape is ignored and the mask is always a rectangle, unlike HALCON, which also
            // offers "octagon" and "rhombus".
            imageOpening = PerImage(image, im => Rank(Rank(im, nH, nW, false, false), nH, nW, true, true));
        }

        public static void GrayClosingShape(HObject image, out HObject imageClosing, HTuple maskHeight,
            HTuple maskWidth, HTuple maskShape)
        {
            // As in the opening, maskShape is ignored here, so HALCON's octagon and rhombus masks
            // become a rectangle.
            GrayClosingRect(image, out imageClosing, maskHeight, maskWidth);
        }

        public static void GrayClosingRect(HObject image, out HObject imageClosing, HTuple maskHeight, HTuple maskWidth)
        {
            int nH = (int)maskHeight.L, nW = (int)maskWidth.L;
            imageClosing = PerImage(image, im => Closing(im, nH, nW));
        }

        public static void AbsDiffImage(HObject image1, HObject image2, out HObject imageAbsDiff, HTuple mult)
        {
            ImageData b = image2.Image;
            double dMult = mult.D;
            imageAbsDiff = PerImage(image1, a => Pixels(a, i => Math.Abs(a.Pix[i] - b.Pix[i]) * dMult));
        }

        public static void GrayHistoAbs(HObject regions, HObject image, HTuple quantization, out HTuple absoluteHisto)
        {
            var aCount = new long[256];
            // quantization is ignored, so there are always 256 bins of width 1. All regions are
            // merged into one before counting.
            foreach (double v in image.Image.Values(regions.Union))
                aCount[(int)v]++;
            absoluteHisto = new HTuple(aCount);
        }

        public static void Intensity(HObject regions, HObject image, out HTuple mean, out HTuple deviation)
        {
            double[][] aValues = regions.Regions.Select(r => image.Image.Values(r)).ToArray();
            mean = Doubles(aValues.Select(v => GrayStat(v, "mean")));
            deviation = Doubles(aValues.Select(v => GrayStat(v, "deviation")));
        }

        public static void GrayFeatures(HObject regions, HObject image, HTuple features, out HTuple value)
        {
            value = Doubles(regions.Regions.SelectMany(r => Strings(features)
                .Select(f => GrayStat(image.Image.Values(r), f))));
        }

        public static void SelectGray(HObject regions, HObject image, out HObject selectedRegions, HTuple features,
            HTuple operation, HTuple min, HTuple max)
        {
            // operation is ignored, and every feature must lie in its range as with HALCON's
            // "and"; HALCON's "or" is not honoured.
            selectedRegions = SelectBy(regions, features, min, max, (r, f) => GrayStat(image.Image.Values(r), f));
        }

        #endregion

        #region region sets

        public static void GenEmptyObj(out HObject emptyObject) { emptyObject = new HObject(); }

        public static void GenEmptyRegion(out HObject emptyRegion) { emptyRegion = new HObject(new RegionData(new Run[0])); }

        public static void Union1(HObject region, out HObject regionUnion) { regionUnion = new HObject(region.Union); }

        public static void Union2(HObject region1, HObject region2, out HObject regionUnion)
        {
            RegionData other = region2.Union;
            regionUnion = Morph(region1, r => RegionData.UnionAll(new[] { r, other }));
        }

        public static void Intersection(HObject region1, HObject region2, out HObject regionIntersection)
        {
            RegionData other = region2.Union;
            regionIntersection = Morph(region1, r => r.Intersect(other));
        }

        public static void Difference(HObject region, HObject sub, out HObject regionDifference)
        {
            RegionData other = sub.Union;
            regionDifference = Morph(region, r => r.Subtract(other));
        }

        public static void Connection(HObject region, out HObject connectedRegions)
        {
            connectedRegions = Objs(region.Regions.SelectMany(r => r.Components()));
        }

        public static void ConcatObj(HObject objects1, HObject objects2, out HObject objectsConcat)
        {
            objectsConcat = Objs(objects1.m_aObjs.Concat(objects2.m_aObjs));
        }

        public static void SelectObj(HObject objects, out HObject objectSelected, HTuple index)
        {
            objectSelected = Objs(index.LArr.Select(i => objects.m_aObjs[i - 1]));
        }

        public static void RemoveObj(HObject objects, out HObject objectsReduced, HTuple index)
        {
            long[] aIndex = index.LArr;
            objectsReduced = Objs(objects.m_aObjs.Where((o, i) => !aIndex.Contains(i + 1)));
        }

        public static void CountObj(HObject objects, out HTuple number) { number = new HTuple(objects.m_aObjs.Length); }

        public static void SortRegion(HObject regions, out HObject sortedRegions, HTuple sortMode, HTuple order,
            HTuple rowOrCol)
        {
            // sortMode, order and rowOrCol are ignored. Regions always go ascending by their first
            // run's row, then its first column, with empty regions last, whereas HALCON can also
            // sort descending, column first or by other points.
            sortedRegions = Objs(regions.Regions.OrderBy(r => r.IsEmpty ? int.MaxValue : r.Runs[0].R)
                .ThenBy(r => r.IsEmpty ? int.MaxValue : r.Runs[0].A));
        }

        public static void TestEqualRegion(HObject regions1, HObject regions2, out HTuple isEqual)
        {
            // Only the first region of each set is compared, and by identical run lists, whereas
            // HALCON compares the two sets region by region.
            RegionData a = regions1.Regions[0], b = regions2.Regions[0];
            isEqual = new HTuple(a.Runs.SequenceEqual(b.Runs) ? 1 : 0);
        }

        #endregion

        #region shapes and features

        public static void RegionFeatures(HObject regions, HTuple features, out HTuple value)
        {
            value = new HTuple(regions.Regions.SelectMany(r => Strings(features).Select(f => ShapeFeature(r, f))).ToArray());
        }

        public static void SelectShape(HObject regions, out HObject selectedRegions, HTuple features,
            HTuple operation, HTuple min, HTuple max)
        {
            // operation is ignored, and every feature must lie in its range as with HALCON's
            // "and"; HALCON's "or" is not honoured.
            selectedRegions = SelectBy(regions, features, min, max, (r, f) => r.Feature(f));
        }

        public static void SelectShapeStd(HObject regions, out HObject selectedRegions, HTuple shape, HTuple percent)
        {
            // shape and percent are ignored and only the largest region is returned, as HALCON
            // does for "max_area"; its other shapes, such as "rectangle1", are not honoured.
            selectedRegions = Objs(regions.Regions.OrderByDescending(r => r.Area).Take(1));
        }

        public static void SelectShapeProto(HObject regions, HObject pattern, out HObject selectedRegions,
            HTuple feature, HTuple min, HTuple max)
        {
            RegionData proto = pattern.Union;
            // Whatever feature is named, the value is always the percent of each region covered by
            // the pattern, whereas HALCON tells several features apart, such as absolute overlap
            // or centre distance.
            selectedRegions = SelectBy(regions, feature, min, max,
                (r, f) => r.IsEmpty ? 0 : 100.0 * r.Intersect(proto).Area / r.Area);
        }

        public static void FindNeighbors(HObject regions1, HObject regions2, HTuple maxDistance,
            out HTuple regionIndex1, out HTuple regionIndex2)
        {
            Run[] aDisc = RegionData.Disc(maxDistance.D);
            RegionData[] a = regions1.Regions, b = regions2.Regions;
            var lsPairs = new List<long[]>();
            for (int i = 0; i < a.Length; i++)
            {
                RegionData grown = a[i].Dilate(aDisc);
                for (int j = 0; j < b.Length; j++)
                    if (!grown.Intersect(b[j]).IsEmpty)
                        lsPairs.Add(new long[] { i + 1, j + 1 });
            }
            regionIndex1 = Longs(lsPairs.Select(p => p[0]));
            regionIndex2 = Longs(lsPairs.Select(p => p[1]));
        }

        #endregion

        #region morphology

        public static void DilationCircle(HObject region, out HObject regionDilation, HTuple radius)
        {
            Run[] aDisc = RegionData.Disc(radius.D);
            regionDilation = Morph(region, r => r.Dilate(aDisc));
        }

        public static void ErosionCircle(HObject region, out HObject regionErosion, HTuple radius)
        {
            Run[] aDisc = RegionData.Disc(radius.D);
            regionErosion = Morph(region, r => r.Erode(aDisc));
        }

        public static void ClosingCircle(HObject region, out HObject regionClosing, HTuple radius)
        {
            Run[] aDisc = RegionData.Disc(radius.D);
            regionClosing = Morph(region, r => r.Dilate(aDisc).Erode(aDisc));
        }

        public static void DilationRectangle1(HObject region, out HObject regionDilation, HTuple width, HTuple height)
        {
            int nW = (int)width.L, nH = (int)height.L;
            Run[] aRect = Enumerable.Range(-(nH - 1) / 2, nH).Select(dy => new Run(dy, -(nW - 1) / 2, nW / 2)).ToArray();
            regionDilation = Morph(region, r => r.Dilate(aRect));
        }

        public static void FillUp(HObject region, out HObject regionFillUp)
        {
            regionFillUp = Morph(region, r => r.FillUp());
        }

        public static void Boundary(HObject region, out HObject regionBorder, HTuple boundaryType)
        {
            Run[] aCross = { new Run(0, -1, 1), new Run(-1, 0, 0), new Run(1, 0, 0) };
            // boundaryType is ignored, and the result is always the inner border left by a
            // plus-shaped erosion, while HALCON also offers "outer" and "inner_filled".
            regionBorder = Morph(region, r => r.Subtract(r.Erode(aCross)));
        }

        #endregion

        #region geometry

        public static void GenEllipse(out HObject ellipse, HTuple row, HTuple column, HTuple phi, HTuple radius1,
            HTuple radius2)
        {
            double r0 = row.D, c0 = column.D, ra = radius1.D, rb = radius2.D;
            double cos = Math.Cos(phi.D), sin = Math.Sin(phi.D);
            // (u/ra)^2 + (v/rb)^2 <= 1 with u = dx cos + dy sin, v = dy cos - dx sin, dy pointing up.
            double A = cos * cos / (ra * ra) + sin * sin / (rb * rb);
            double dHalfHeight = Math.Sqrt(ra * ra * sin * sin + rb * rb * cos * cos);
            var ls = new List<Run>();
            for (int r = (int)Math.Ceiling(r0 - dHalfHeight); r <= (int)Math.Floor(r0 + dHalfHeight); r++)
            {
                double dy = r0 - r;
                double B = 2 * dy * cos * sin * (1 / (ra * ra) - 1 / (rb * rb));
                double C = dy * dy * (sin * sin / (ra * ra) + cos * cos / (rb * rb)) - 1;
                double dDisc = B * B - 4 * A * C;
                if (dDisc < 0) continue;
                double x1 = (-B - Math.Sqrt(dDisc)) / (2 * A), x2 = (-B + Math.Sqrt(dDisc)) / (2 * A);
                ls.Add(new Run(r, (int)Math.Ceiling(c0 + x1 - 1e-9), (int)Math.Floor(c0 + x2 + 1e-9)));
            }
            ellipse = new HObject(new RegionData(ls));
        }

        public static void GenRegionLine(out HObject regionLines, HTuple beginRow, HTuple beginCol, HTuple endRow,
            HTuple endCol)
        {
            int r0 = (int)Math.Round(beginRow.D), c0 = (int)Math.Round(beginCol.D);
            int r1 = (int)Math.Round(endRow.D), c1 = (int)Math.Round(endCol.D);
            int n = Math.Max(Math.Abs(r1 - r0), Math.Abs(c1 - c0));
            regionLines = new HObject(new RegionData(Enumerable.Range(0, n + 1).Select(i =>
            {
                int r = (int)Math.Round(r0 + (r1 - r0) * (n == 0 ? 0.0 : (double)i / n));
                int c = (int)Math.Round(c0 + (c1 - c0) * (n == 0 ? 0.0 : (double)i / n));
                return new Run(r, c, c);
            })));
        }

        public static void GetRegionRuns(HObject region, out HTuple row, out HTuple columnBegin, out HTuple columnEnd)
        {
            Run[] aRuns = region.Regions[0].Runs;
            row = Longs(aRuns.Select(x => (long)x.R));
            columnBegin = Longs(aRuns.Select(x => (long)x.A));
            columnEnd = Longs(aRuns.Select(x => (long)x.B));
        }

        public static void GenRegionRuns(out HObject region, HTuple row, HTuple columnBegin, HTuple columnEnd)
        {
            long[] aRows = row.LArr, aBegin = columnBegin.LArr, aEnd = columnEnd.LArr;
            region = new HObject(new RegionData(aRows.Select((r, i) => new Run((int)r, (int)aBegin[i], (int)aEnd[i]))));
        }

        public static void HomMat2dIdentity(out HTuple homMat2DIdentity)
        {
            homMat2DIdentity = new HTuple(new double[] { 1, 0, 0, 0, 1, 0 });
        }

        /// <summary>homMat2D followed by a rotation by phi about (px, py).</summary>
        public static void HomMat2dRotate(HTuple homMat2D, HTuple phi, HTuple px, HTuple py, out HTuple homMat2DRotate)
        {
            double[] m = homMat2D.DArr;
            double cos = Math.Cos(phi.D), sin = Math.Sin(phi.D), x = px.D, y = py.D;
            double[] rot = { cos, -sin, x - cos * x + sin * y, sin, cos, y - sin * x - cos * y };
            homMat2DRotate = new HTuple(new double[] {
                rot[0] * m[0] + rot[1] * m[3], rot[0] * m[1] + rot[1] * m[4], rot[0] * m[2] + rot[1] * m[5] + rot[2],
                rot[3] * m[0] + rot[4] * m[3], rot[3] * m[1] + rot[4] * m[4], rot[3] * m[2] + rot[4] * m[5] + rot[5] });
        }

        public static void AffineTransPoint2d(HTuple homMat2D, HTuple px, HTuple py, out HTuple qx, out HTuple qy)
        {
            double[] m = homMat2D.DArr, x = px.DArr, y = py.DArr;
            qx = Doubles(x.Select((v, i) => m[0] * v + m[1] * y[i] + m[2]));
            qy = Doubles(x.Select((v, i) => m[3] * v + m[4] * y[i] + m[5]));
        }

        #endregion

        #region system

        /// <summary>Regions are never clipped here, so no setting is read.</summary>
        public static void SetSystem(HTuple systemParameter, HTuple value) { }

        public static void CountSeconds(out HTuple seconds)
        {
            seconds = new HTuple((double)Stopwatch.GetTimestamp() / Stopwatch.Frequency);
        }

        #endregion
    }
}
