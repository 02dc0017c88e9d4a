namespace NORNERIO.Algo
{
    /// <summary>
    /// One row of a wafer mask: the row spans columns X1..X2.
    /// </summary>
    public struct MaskItem
    {
        public int X1;
        public int X2;
    }
}
