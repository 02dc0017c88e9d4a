// Part of the stand-in for HALCON's HalconDotNet (MVTec HALCON is not available here): a region
// kept as sorted, merged runs, with the set, morphology and shape operations the operators use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    internal struct Run
    {
        internal int R, A, B;
        internal Run(int nRow, int nFirstCol, int nLastCol) { R = nRow; A = nFirstCol; B = nLastCol; }
    }

    internal sealed class RegionData
    {
        /// <summary>Sorted by row, then column; runs of one row neither overlap nor touch.</summary>
        internal readonly Run[] Runs;

        internal RegionData(IEnumerable<Run> runs)
        {
            var ls = new List<Run>();
            foreach (Run run in runs.Where(x => x.A <= x.B).OrderBy(x => x.R).ThenBy(x => x.A))
            {
                int n = ls.Count - 1;
                if (n >= 0 && ls[n].R == run.R && run.A <= ls[n].B + 1)
                    ls[n] = new Run(run.R, ls[n].A, Math.Max(ls[n].B, run.B));
                else
                    ls.Add(run);
            }
            Runs = ls.ToArray();
        }

        internal static RegionData UnionAll(IEnumerable<RegionData> regions)
        {
            return new RegionData(regions.SelectMany(r => r.Runs));
        }

        internal long Area { get { return Runs.Sum(x => (long)(x.B - x.A + 1)); } }
        internal bool IsEmpty { get { return Runs.Length == 0; } }

        internal RegionData Intersect(RegionData other)
        {
            var ls = new List<Run>();
            Run[] a = Runs, b = other.Runs;
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (a[i].R != b[j].R)
                {
                    if (a[i].R < b[j].R) i++; else j++;
                    continue;
                }
                int lo = Math.Max(a[i].A, b[j].A), hi = Math.Min(a[i].B, b[j].B);
                if (lo <= hi) ls.Add(new Run(a[i].R, lo, hi));
                if (a[i].B < b[j].B) i++; else j++;
            }
            return new RegionData(ls);
        }

        internal RegionData Subtract(RegionData other)
        {
            var ls = new List<Run>();
            Run[] b = other.Runs;
            int j = 0;
            foreach (Run x in Runs)
            {
                while (j < b.Length && (b[j].R < x.R || (b[j].R == x.R && b[j].B < x.A))) j++;
                int nCur = x.A;
                for (int k = j; k < b.Length && b[k].R == x.R && b[k].A <= x.B; k++)
                {
                    if (b[k].A > nCur) ls.Add(new Run(x.R, nCur, b[k].A - 1));
                    nCur = Math.Max(nCur, b[k].B + 1);
                }
                if (nCur <= x.B) ls.Add(new Run(x.R, nCur, x.B));
            }
            return new RegionData(ls);
        }

        /// <summary>A structuring element as rows: (row offset, first and last column offset).</summary>
        internal static Run[] Disc(double dRadius)
        {
            int k = (int)Math.Floor(dRadius);
            return Enumerable.Range(-k, 2 * k + 1)
                .Select(dy => { int w = (int)Math.Floor(Math.Sqrt(dRadius * dRadius - dy * dy)); return new Run(dy, -w, w); })
                .ToArray();
        }

        internal RegionData Dilate(Run[] element)
        {
            return new RegionData(element.SelectMany(e => Runs.Select(x => new Run(x.R + e.R, x.A + e.A, x.B + e.B))));
        }

        /// <summary>The pixels where the whole element, placed on them, lies inside the region.</summary>
        internal RegionData Erode(Run[] element)
        {
            RegionData result = null;
            foreach (Run e in element)
            {
                var shifted = new RegionData(Runs.Select(x => new Run(x.R - e.R, x.A - e.A, x.B - e.B)));
                result = result == null ? shifted : result.Intersect(shifted);
                if (result.IsEmpty) break;
            }
            return result ?? this;
        }

        /// <summary>The connected parts, each ordered by its first pixel; 8- or 4-neighbourhood.</summary>
        internal List<RegionData> Components(bool b8 = true)
        {
            int n = Runs.Length, d = b8 ? 1 : 0;
            var aParent = Enumerable.Range(0, n).ToArray();
            int Find(int i)
            {
                while (aParent[i] != i) i = aParent[i] = aParent[aParent[i]];
                return i;
            }
            int j = 0;
            for (int i = 0; i < n; i++)
            {
                int nBelow = Runs[i].R + 1;
                while (j < n && (Runs[j].R < nBelow || (Runs[j].R == nBelow && Runs[j].B < Runs[i].A - d))) j++;
                for (int k = j; k < n && Runs[k].R == nBelow && Runs[k].A <= Runs[i].B + d; k++)
                {
                    int ri = Find(i), rk = Find(k);
                    if (ri != rk) aParent[Math.Max(ri, rk)] = Math.Min(ri, rk);
                }
            }
            return Enumerable.Range(0, n).GroupBy(Find).OrderBy(g => g.Key)
                .Select(g => new RegionData(g.Select(i => Runs[i]))).ToList();
        }

        internal RegionData FillUp()
        {
            if (IsEmpty) return this;
            int r0 = Runs.Min(x => x.R) - 1, r1 = Runs.Max(x => x.R) + 1;
            int c0 = Runs.Min(x => x.A) - 1, c1 = Runs.Max(x => x.B) + 1;
            var box = new RegionData(Enumerable.Range(r0, r1 - r0 + 1).Select(r => new Run(r, c0, c1)));
            // The first part of the background holds the frame around the region; the rest are holes.
            List<RegionData> lsBackground = box.Subtract(this).Components(false);
            return UnionAll(lsBackground.Skip(1).Append(this));
        }

        internal double Feature(string sFeature)
        {
            double n = Area;
            if (n == 0) return 0;
            double dRow = Runs.Sum(x => (double)x.R * (x.B - x.A + 1)) / n;
            double dCol = Runs.Sum(x => (x.A + x.B) / 2.0 * (x.B - x.A + 1)) / n;
            switch (sFeature)
            {
                case "area": return n;
                case "row": return dRow;
                case "column": return dCol;
                case "width": return Runs.Max(x => x.B) - Runs.Min(x => x.A) + 1;
                case "height": return Runs.Max(x => x.R) - Runs.Min(x => x.R) + 1;
                // This always counts with the 8-neighbourhood, whereas HALCON's connect_num
                // follows the system's neighborhood setting, which is 8 by default.
                case "connect_num": return Components().Count;
                case "circularity":
                    double dMax = Runs.Max(x =>
                    {
                        double dx = Math.Max(Math.Abs(x.A - dCol), Math.Abs(x.B - dCol)), dy = x.R - dRow;
                        return dx * dx + dy * dy;
                    });
                    return dMax == 0 ? 1 : Math.Min(1, n / (Math.PI * dMax));
                case "anisometry":
                    // Second moments with each pixel taken as a unit square.
                    double m20 = 0, m02 = 0, m11 = 0;
                    foreach (Run x in Runs)
                    {
                        double k = x.B - x.A + 1, dy = x.R - dRow, dMid = (x.A + x.B) / 2.0 - dCol;
                        m20 += k * dMid * dMid + k * (k * k - 1) / 12 + k / 12;
                        m02 += k * dy * dy + k / 12;
                        m11 += k * dMid * dy;
                    }
                    double dRoot = Math.Sqrt((m20 - m02) * (m20 - m02) + 4 * m11 * m11);
                    return Math.Sqrt((m20 + m02 + dRoot) / (m20 + m02 - dRoot));
            }
            // This stub knows only these eight features and throws ArgumentException for any
            // other, whereas HALCON's region_features supports many more.
            throw new ArgumentException("feature not supported: " + sFeature);
        }
    }
}
