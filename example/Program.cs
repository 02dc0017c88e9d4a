/*
 * Builds a 400 x 400 test image of noisy gray with one bright and one dark square, copies it into
 * a CProImage buffer and converts that into a HALCON image. It then makes the mask and runs
 * InspectByLATHalcon with fixed micro settings, and prints the light and dark results. The
 * inspection reads only the HALCON image and mask, so the CProImage is disposed last.
 */
using System;
using System.Runtime.InteropServices;
using DALSA.SaperaProcessing.CPro;
using HalconDotNet;

namespace NORNERIO.Algo.PDI.Example
{
    /// <summary>
    /// Makes a synthetic wafer image with a bright and a dark defect, builds the wafer mask and
    /// prints what InspectByLATHalcon finds.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            const int nSize = 400;
            byte[] aPix = new byte[nSize * nSize];
            Random random = new Random(7);
            for (int i = 0; i < aPix.Length; i++)
                aPix[i] = (byte)(120 + random.Next(-3, 4));
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    // The bright square covers rows 150 to 153 and columns 120 to 123 at 200, and
                    // the dark one rows 260 to 263 and columns 230 to 233 at 40. Each has 16
                    // pixels, inside the area range 4 to 10000.
                    aPix[(150 + r) * nSize + 120 + c] = 200;
                    aPix[(260 + r) * nSize + 230 + c] = 40;
                }
            }
            CProImage img = new CProImage(nSize, nSize, CProData.FormatEnum.FormatUnsignedInt8);
            Marshal.Copy(aPix, 0, img.GetData(), aPix.Length);
            HObject hImage, hMask, hLight, hDark, hDelta;
            Convert_Sapera_Halcon.CProImage2HalconImage(img, out hImage);

            PDIAlgTool.GenHalconMask(out hMask, 200, 200, 190, 190, 0, 80);
            ParamAlgMicro paramMicro = new ParamAlgMicro
            {
                LATLightNSize = 31, LATLightThrF = 25, LATDarkThrF = 25, DefectCloseSize = 1,
                LightMinArea = 4, LightMaxArea = 10000, DarkMinArea = 4, DarkMaxArea = 10000,
            };
            PDIAlgTool.InspectByLATHalcon(hImage, hMask, paramMicro, out hLight, out hDark, out hDelta);

            Print("light", hLight);
            Print("dark", hDark);
            img.Dispose();
        }

        private static void Print(string sKind, HObject hBlobs)
        {
            HTuple hvArea, hvRow, hvCol;
            // One value comes per blob for each feature, so area, row and column line up by index.
            HOperatorSet.RegionFeatures(hBlobs, "area", out hvArea);
            HOperatorSet.RegionFeatures(hBlobs, "row", out hvRow);
            HOperatorSet.RegionFeatures(hBlobs, "column", out hvCol);
            Console.WriteLine("{0} defects: {1}", sKind, hvArea.Length);
            for (int i = 0; i < hvArea.Length; i++)
                Console.WriteLine("  area {0} px at row {1:0.0}, column {2:0.0}", hvArea.LArr[i], hvRow.DArr[i], hvCol.DArr[i]);
        }
    }
}
