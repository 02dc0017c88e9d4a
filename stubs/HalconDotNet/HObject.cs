// Stand-in for HALCON's HalconDotNet.HObject (MVTec HALCON is not available here): a tuple of
// iconic objects, each a region (RegionData) or an 8-bit gray image (ImageData).
using System;
using System.Linq;

namespace HalconDotNet
{
    public class HObject : IDisposable
    {
        internal readonly object[] m_aObjs;

        public HObject() { m_aObjs = new object[0]; }
        internal HObject(params object[] aObjs) { m_aObjs = aObjs; }

        /// <summary>Releases nothing: the callers dispose objects that an alias still reads.</summary>
        public void Dispose() { }

        /// <summary>Each object as a region; an image counts as its full rectangle.</summary>
        internal RegionData[] Regions
        {
            get { return m_aObjs.Select(o => o as RegionData ?? ((ImageData)o).FullRegion()).ToArray(); }
        }

        internal ImageData Image { get { return (ImageData)m_aObjs[0]; } }
        internal RegionData Union { get { return RegionData.UnionAll(Regions); } }
    }

    /// <summary>One 8-bit gray image, rows one after the other.</summary>
    internal sealed class ImageData
    {
        internal readonly int W, H;
        internal readonly byte[] Pix;

        internal ImageData(int nWidth, int nHeight) { W = nWidth; H = nHeight; Pix = new byte[nWidth * nHeight]; }

        internal RegionData FullRegion()
        {
            return new RegionData(Enumerable.Range(0, H).Select(r => new Run(r, 0, W - 1)));
        }

        /// <summary>The gray values of the region's pixels that lie inside the image.</summary>
        internal double[] Values(RegionData region)
        {
            return region.Runs.Where(run => run.R >= 0 && run.R < H)
                .SelectMany(run => Enumerable.Range(Math.Max(0, run.A), Math.Max(0, Math.Min(W - 1, run.B) - Math.Max(0, run.A) + 1))
                .Select(c => (double)Pix[run.R * W + c])).ToArray();
        }
    }
}
