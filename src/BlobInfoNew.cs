namespace NORNERIO.Define.PSS
{
    /// <summary>
    /// One found blob: the tile it was found in, its global centre, size, and mean gray in the gray
    /// and delta images.
    /// </summary>
    public class BlobInfoNew
    {
        public int nRow;
        public int nCol;
        public double X;
        public double Y;
        public int Width;
        public int Height;
        public int Area;
        public double Gray;
        public double Delta;
    }
}
