/*
 * Builds an interpolation table from a tab-separated calibration file and reads reflectance back
 * from it for a given Y position and brightness. Init must run before Calculate, because it fills
 * the two private dictionaries, keyed by Y, that Calculate reads. Calculate picks the two table
 * rows that bracket Y and, in each row, the brightness interval that brackets the input. It then
 * blends the four corner reflectances by inverse distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace NORNERIO.Algo.PDI
{
    public class Calibaration
    {
        /// <summary>
        /// Clears earlier data first, so a second call replaces the table instead of adding to it.
        /// The first line gives one reflectance per column; each later line gives a Y key, then one
        /// brightness per column.
        /// </summary>
        public void Init(string sCalibrationData)
        {
            dicData.Clear();
            dicValue.Clear();
            // Any bad number or duplicate Y throws before Close is reached; the using declaration
            // still closes the reader then.
            using StreamReader sr = File.OpenText(sCalibrationData);
            string strLine;
            bool isEnergyValue = true;
            List<float> lsEnergy = new List<float>();
            while ((strLine = sr.ReadLine()) != null)//读一行
            {
                if (isEnergyValue)
                {
                    string[] strTemp = strLine.Split("\t".ToCharArray());
                    // Starts at 1 so the header's first cell, which lines up with the Y column of
                    // the data rows, is not read as a reflectance.
                    for (int i = 1; i < strTemp.Length; i++)
                    {
                        string str = strTemp[i];
                        float value = float.Parse(str);
                        //添加第一行能量值                            
                        lsEnergy.Add(value);
                    }
                    isEnergyValue = false;
                }
                else
                {
                    string[] strTemp = strLine.Split("\t".ToCharArray());
                    //数组Y坐标
                    float fY = float.Parse(strTemp[0]);
                    List<float> X = new List<float>();
                    // Value i of a data row pairs with lsEnergy[i - 1], so a row with more values
                    // than the header makes the lsEnergy lookup below throw.
                    for (int i = 1; i < strTemp.Length; i++)
                    {
                        string str = strTemp[i];
                        float value = float.Parse(str);
                        X.Add(value);
                    }

                    //建立原始XY坐标系
                    List<float> XTrace = new List<float>();
                    List<float> XOld = new List<float>();
                    XTrace.AddRange(X.ToArray());
                    // Brightness is sorted in rising order for the interval search in Calculate,
                    // and the loop below moves each reflectance along with its brightness.
                    // Example: brightness 5, 3 under reflectances 0.2, 0.4 becomes X = [3, 5] and
                    // XOld = [0.4, 0.2].
                    X.Sort();

                    foreach (float item in X)
                    {
                        // IndexOf returns the first match, so each column found is marked as taken
                        // and equal brightness values in one row keep their own reflectances.
                        int nIndex = XTrace.IndexOf(item);
                        XOld.Add(lsEnergy[nIndex]);
                        XTrace[nIndex] = float.NaN;
                    }
                    dicData.Add(fY, X);
                    dicValue.Add(fY, XOld);
                }
            }
            // Both dictionaries are rebuilt in rising Y, the order that Calculate walks.
            dicData = dicData.OrderBy(o => o.Key).ToDictionary(o => o.Key, o => o.Value);
            dicValue = dicValue.OrderBy(o => o.Key).ToDictionary(o => o.Key, o => o.Value);
            sr.Close();
        }

        /// <summary>
        /// Returns -1 as a no-value marker when fewer than two rows are loaded, or when Y or the
        /// brightness falls outside the table.
        /// </summary>
        public float Calculate(float fYValue, float fEnergy)
        {
            float fTheoretical_Difference_Value = -1f;
            if (dicData.Count < 2)
            {
                return fTheoretical_Difference_Value;
            }
            if (fYValue < dicData.Keys.First() || fYValue > dicData.Keys.Last())
            {
                return fTheoretical_Difference_Value;
            }
            //先寻找Y大于等于所选Y的左右两条数组
            float K1 = 0;//左边Y
            float K2 = 0;//右边Y
            // A Y equal to a table key takes the first pair that holds it; Y lies within the table,
            // so a pair is found before ElementAt(i + 1) could run past the end.
            for (int i = 0; i < dicData.Count; i++)
            {
                float fKeyLast = dicData.ElementAt(i).Key;
                float fKeyNext = dicData.ElementAt(i + 1).Key;
                if (fYValue >= fKeyLast && fYValue <= fKeyNext)
                {
                    K1 = fKeyLast;
                    K2 = fKeyNext;
                    break;
                }
            }
            //由Y坐标选择数组
            List<float> X1 = dicData[K1];
            List<float> X2 = dicData[K2];
            List<float> Y1 = dicValue[K1];
            List<float> Y2 = dicValue[K2];
            //横坐标
            float X1_min = 0,
                X1_max = 0,
                X2_min = 0,
                X2_max = 0;
            //纵坐标
            float Y1_min = 0,
                Y1_max = 0,
                Y2_min = 0,
                Y2_max = 0;
            // The brightness must lie within the range of both rows, because each row's interval
            // search below needs a bracketing pair.
            if (
                fEnergy < X1.First()
                || fEnergy > X1.Last()
                || fEnergy < X2.First()
                || fEnergy > X2.Last()
               )
            {
                return fTheoretical_Difference_Value;
            }
            else
            {
                //下面通过范围来选择插值范围
                for (int i = 0; i < X1.Count; i++)
                {
                    // A brightness equal to a table entry takes the first interval that holds it.
                    if (fEnergy >= X1[i] && fEnergy <= X1[i + 1])
                    {
                        X1_min = X1[i];
                        X1_max = X1[i + 1];
                        Y1_min = Y1[i];
                        Y1_max = Y1[i + 1];
                        break;
                    }
                }
                for (int i = 0; i < X2.Count; i++)
                {
                    if (fEnergy >= X2[i] && fEnergy <= X2[i + 1])
                    {
                        X2_min = X2[i];
                        X2_max = X2[i + 1];
                        Y2_min = Y2[i];
                        Y2_max = Y2[i + 1];
                        break;
                    }
                }
                //欧几里德公式根据距离的反比定权 

                //x:Y坐标  y:X坐标
                float d1 = (float)Math.Sqrt(Math.Pow(fYValue - K1, 2) + Math.Pow(X1_min - fEnergy, 2));
                float d2 = (float)Math.Sqrt(Math.Pow(fYValue - K1, 2) + Math.Pow(X1_max - fEnergy, 2));
                float d3 = (float)Math.Sqrt(Math.Pow(fYValue - K2, 2) + Math.Pow(X2_min - fEnergy, 2));
                float d4 = (float)Math.Sqrt(Math.Pow(fYValue - K2, 2) + Math.Pow(X2_max - fEnergy, 2));

                //权重反转，距离越近，权重越大
                float d = (((d2 * d3 * d4) + (d1 * d3 * d4) + (d1 * d2 * d4) + (d1 * d3 * d2)));
                float a1 = d2 * d3 * d4 / d;
                float a2 = d1 * d3 * d4 / d;
                float a3 = d2 * d1 * d4 / d;
                float a4 = d2 * d3 * d1 / d;

                fTheoretical_Difference_Value = Y1_min * a1 + Y1_max * a2 + Y2_min * a3 + Y2_max * a4;
            }

            return fTheoretical_Difference_Value;
        }

        /// <summary>
        /// Maps each Y to its brightness values in rising order; dicValue holds the matching
        /// reflectances at the same positions.
        /// </summary>
        private Dictionary<float, List<float>> dicData = new Dictionary<float, List<float>>();//输入亮度值
        private Dictionary<float, List<float>> dicValue = new Dictionary<float, List<float>>();//输入反射率

    }
}
