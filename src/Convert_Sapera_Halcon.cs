using DALSA.SaperaProcessing.CPro;
using HalconDotNet;

namespace NORNERIO.Algo
{
    public class Convert_Sapera_Halcon
    {
        /// <summary>
        /// A HALCON byte image of the same size holding a copy of the 8-bit gray values.
        /// </summary>
        public static void CProImage2HalconImage(CProImage img, out HObject hImg)
        {
            HOperatorSet.GenImage1(out hImg, "byte", img.Width, img.Height, img.GetData().ToInt64());
        }
    }
}
