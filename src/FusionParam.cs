/*
 * Serializable settings for image fusion: a list of per-channel affine coefficients and distances,
 * a ParamGross, and the fusion mode.
 */
using System;
using System.Collections.Generic;

namespace NORNERIO.Algo.PDI
{
    [Serializable]
    public class FusionParam
    {
        public List<FusionCHParam> lsFusionCHParams = new List<FusionCHParam>();
        public ParamGross paramGross = new ParamGross();

        public FUSIONMODE mode = FUSIONMODE.NA;
    }

    [Serializable]
    public class FusionCHParam
    {
        public List<double> lsAffineParams = new List<double>();
        public double DNdistance = 1;
    }

    [Serializable]
    public enum FUSIONMODE
    {
        /// <summary>
        /// NA, value 0, is the mode a new FusionParam starts with.
        /// </summary>
        NA = 0,
        DIC = 1,
        DF = 2,
        PL = 3,
        DIC_DF_1 = 4,
        DIC_DF_2 = 5,
        DIC_PL_1 = 6,
        DIC_DF_PL_1 = 7,
    }
}
