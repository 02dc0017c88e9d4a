using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DALSA.SaperaProcessing.CPro;

namespace NORNERIO.Algo
{
    public class WaferMask
    {
        /// <summary>
        /// Sets the pixels of the given runs (row, first column, length) to value; the parts of a
        /// run outside the image are left out.
        /// </summary>
        public static void MaskImage(CProImage img, List<int> rows, List<int> cols, List<int> runs, byte value)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i] >= 0 && rows[i] < img.Height)
                    SetRun(img, rows[i], cols[i], cols[i] + runs[i] - 1, value);
            }
        }

        /// <summary>
        /// In row i the pixels left of aMask[i].X1 and right of aMask[i].X2 are set to value; a
        /// row past the end of aMask is set whole.
        /// </summary>
        public static void MakeMaskImageEx(CProImage img, MaskItem[] aMask, byte value)
        {
            for (int i = 0; i < img.Height; i++)
            {
                if (i < aMask.Length)
                {
                    SetRun(img, i, 0, aMask[i].X1 - 1, value);
                    SetRun(img, i, aMask[i].X2 + 1, img.Width - 1, value);
                }
                else
                {
                    SetRun(img, i, 0, img.Width - 1, value);
                }
            }
        }

        private static void SetRun(CProImage img, int nRow, int nFirstCol, int nLastCol, byte value)
        {
            int nStart = Math.Max(0, nFirstCol), nEnd = Math.Min(img.Width - 1, nLastCol);
            if (nEnd < nStart)
                return;
            byte[] aValues = new byte[nEnd - nStart + 1];
            Array.Fill(aValues, value);
            Marshal.Copy(aValues, 0, img.GetData() + nRow * img.Width + nStart, aValues.Length);
        }
    }
}
