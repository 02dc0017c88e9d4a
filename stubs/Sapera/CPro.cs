// Stand-in for Teledyne DALSA Sapera Processing's DALSA.SaperaProcessing.CPro (not available here):
// 8-bit images over a native buffer, ROI views on a shared buffer, and the local adaptive threshold.
using System;
using System.Runtime.InteropServices;

namespace DALSA.SaperaProcessing.CPro
{
    public class CProData
    {
        public enum FormatEnum
        {
            FormatUnsignedInt8,
        }
    }

    public class CProRect
    {
        internal readonly int X, Y, Width, Height;

        public CProRect(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    public unsafe class CProImage : IDisposable
    {
        private IntPtr m_pData;
        private readonly bool m_bOwnsData;
        internal readonly CProRect Roi;

        /// <summary>An image that owns a zeroed buffer of width x height bytes; its ROI is the whole image.</summary>
        public CProImage(int width, int height, CProData.FormatEnum format)
        {
            Width = width;
            Height = height;
            Format = format;
            Roi = new CProRect(0, 0, width, height);
            m_pData = (IntPtr)NativeMemory.AllocZeroed((nuint)(width * height));
            m_bOwnsData = true;
        }

        /// <summary>A view with its own ROI on a buffer that another image owns: no copy is made.</summary>
        public CProImage(int width, int height, CProData.FormatEnum format, CProRect roi, IntPtr data, bool bCopyData)
        {
            Width = width;
            Height = height;
            Format = format;
            Roi = roi;
            m_pData = data;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public CProData.FormatEnum Format { get; private set; }

        public IntPtr GetData()
        {
            return m_pData;
        }

        internal Span<byte> Pixels { get { return new Span<byte>((void*)m_pData, Width * Height); } }

        public void Dispose()
        {
            if (m_bOwnsData && m_pData != IntPtr.Zero)
                NativeMemory.Free((void*)m_pData);
            m_pData = IntPtr.Zero;
        }
    }

    public class CProBasic : IDisposable
    {
        public enum ThreshOffsetMethod
        {
            ThreshOffsetStdDev,
            ThreshOffsetConstant,
        }

        public enum ThreshLevelType
        {
            ThreshULDynamicLevels,
        }

        public enum ThreshResultType
        {
            ThreshKeepLev,
        }

        /// <summary>
        /// Within src's ROI, a pixel outside [m - lo, m + hi] of its local window (mean m, standard
        /// deviation s, the window clipped to the ROI) is a defect: 255 in dst with invert, else 0.
        /// </summary>
        public void LocalAdaptThresh(CProImage src, CProImage dst, int localWidth, int localHeight,
            ThreshOffsetMethod offsetMethod, float loOffset, float hiOffset, float minOffsetBase, bool invert,
            ThreshLevelType levels, ThreshResultType result)
        {
            CProRect roi = src.Roi;
            int nW = roi.Width, nH = roi.Height;
            // Summed-area tables of the values and of their squares over the ROI.
            var aSum = new double[(nW + 1) * (nH + 1)];
            var aSq = new double[(nW + 1) * (nH + 1)];
            Span<byte> aSrc = src.Pixels;
            for (int r = 0; r < nH; r++)
            {
                for (int c = 0; c < nW; c++)
                {
                    double v = aSrc[(roi.Y + r) * src.Width + roi.X + c];
                    int i = (r + 1) * (nW + 1) + c + 1;
                    aSum[i] = v + aSum[i - 1] + aSum[i - nW - 1] - aSum[i - nW - 2];
                    aSq[i] = v * v + aSq[i - 1] + aSq[i - nW - 1] - aSq[i - nW - 2];
                }
            }

            Span<byte> aDst = dst.Pixels;
            for (int r = 0; r < nH; r++)
            {
                int r0 = Math.Max(0, r - localHeight / 2), r1 = Math.Min(nH, r + (localHeight - 1) / 2 + 1);
                for (int c = 0; c < nW; c++)
                {
                    int c0 = Math.Max(0, c - localWidth / 2), c1 = Math.Min(nW, c + (localWidth - 1) / 2 + 1);
                    int a = r0 * (nW + 1) + c0, b = r0 * (nW + 1) + c1, d = r1 * (nW + 1) + c0, e = r1 * (nW + 1) + c1;
                    double n = (r1 - r0) * (c1 - c0);
                    double dMean = (aSum[e] - aSum[b] - aSum[d] + aSum[a]) / n;
                    double dStd = Math.Sqrt(Math.Max(0, (aSq[e] - aSq[b] - aSq[d] + aSq[a]) / n - dMean * dMean));
                    double dLo = offsetMethod == ThreshOffsetMethod.ThreshOffsetStdDev ? loOffset * dStd : loOffset;
                    double dHi = offsetMethod == ThreshOffsetMethod.ThreshOffsetStdDev ? hiOffset * dStd : hiOffset;
                    double v = aSrc[(roi.Y + r) * src.Width + roi.X + c];
                    bool bOutside = v < dMean - Math.Max(dLo, minOffsetBase) || v > dMean + Math.Max(dHi, minOffsetBase);
                    aDst[(roi.Y + r) * dst.Width + roi.X + c] = (byte)(bOutside == invert ? 255 : 0);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
