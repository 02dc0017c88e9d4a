/*
 * Carries the fusion settings: the bright-to-dark field energy ratio and a switch for saving debug
 * data. Both are initialized to match their DefaultValue.
 */
using NORNERIO.Define;
using NORNERIO.Define.Algo;
using System;
using System.ComponentModel;
using System.Drawing.Imaging;

namespace NORNERIO.Algo.PDI
{
    [Serializable]
    [TypeConverter(typeof(PropertySorter))]
    public class ParamGross : Param
    {

        /// <summary>
        /// DefaultValue(1d) is a double, so it equals the property's value 1; an int literal would
        /// box as Int32 and never compare equal.
        /// </summary>
        [DisplayName("明暗场能量比")]
        [Category("融合参数")]
        [Description("明暗场能量比,1")]
        [PropertyOrder(0)]
        [DefaultValue(1d)]
        public double dEneryRatio { get; set; } = 1;


        [DisplayName("保存调试信息")]
        [Category("融合参数")]
        [Description("保存调试信息,true")]
        [PropertyOrder(0)]
        [DefaultValue(true)]
        public bool bEnableDebug { get; set; } = true;

    }
}
