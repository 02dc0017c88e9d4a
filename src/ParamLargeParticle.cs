/*
 * Describes large-particle settings for a property grid: each property carries a display name,
 * category, description, sort order and default through attributes, and the class derives from
 * Param.
 */
using NORNERIO.Define;
using System.ComponentModel;

namespace NORNERIO.Algo.PDI
{
    /// <summary>
    /// PropertyOrder numbers run from 1 to 10 in declaration order; a new property should take 11.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(NORNERIO.Define.PropertySorter))]
    public class ParamLargeParticle: NORNERIO.Define.Param
    {
        /// <summary>
        /// DefaultValue does not assign the value; a property grid uses it to mark changes and
        /// restore on reset. ChildAlgParams.DisableAll clears this flag when large-particle
        /// settings are left out of a loaded set.
        /// </summary>
        [System.ComponentModel.DisplayName("是否检测")]
        [System.ComponentModel.Category("大颗粒")]
        [System.ComponentModel.Description("使能")]
        [NORNERIO.Define.PropertyOrder(1)]
        [System.ComponentModel.DefaultValue(typeof(bool), "true")]
        public bool Enable { get; set; }

        [System.ComponentModel.DisplayName("暗缺陷灰度值")]
        [System.ComponentModel.Category("大颗粒")]
        [System.ComponentModel.Description("最小灰度值")]
        [NORNERIO.Define.PropertyOrder(2)]
        [System.ComponentModel.DefaultValue(typeof(int), "15")]
        public int nDarkGray { get; set; }

        [System.ComponentModel.DisplayName("亮缺陷灰度值")]
        [System.ComponentModel.Category("大颗粒")]
        [System.ComponentModel.Description("最大灰度值")]
        [NORNERIO.Define.PropertyOrder(3)]
        [System.ComponentModel.DefaultValue(typeof(int), "15")]
        public int nLightGray { get; set; }

        [System.ComponentModel.DisplayName("最小面积")]
        [System.ComponentModel.Category("大颗粒")]
        [System.ComponentModel.Description("最小面积")]
        [NORNERIO.Define.PropertyOrder(4)]
        [System.ComponentModel.DefaultValue(typeof(int), "10")]
        public int nMinArea { get; set; }

        /// <summary>
        /// Typed double despite the n prefix, so fractional thresholds such as the default 0.5 fit.
        /// </summary>
        [System.ComponentModel.DisplayName("最小圆度")]
        [System.ComponentModel.Category("大颗粒")]
        [System.ComponentModel.Description("最小圆度")]
        [NORNERIO.Define.PropertyOrder(5)]
        [System.ComponentModel.DefaultValue(typeof(double), "0.5")]
        public double nMinCircularity { get; set; }

        /// <summary>
        /// Anisometry is the major-to-minor axis ratio, at least 1, so the default 3.0 allows
        /// shapes up to three times as long as wide.
        /// </summary>
        [System.ComponentModel.DisplayName("最大长宽比")]
        [System.ComponentModel.Category("大颗粒")]
        [System.ComponentModel.Description("最大长宽比")]
        [NORNERIO.Define.PropertyOrder(6)]
        [System.ComponentModel.DefaultValue(typeof(double), "3.0")]
        public double dMaxAnisometry { get; set; }

        [System.ComponentModel.DisplayName("缩进值")]
        [System.ComponentModel.Category("大颗粒")]
        [System.ComponentModel.Description("缩进值")]
        [NORNERIO.Define.PropertyOrder(7)]
        [System.ComponentModel.DefaultValue(typeof(double), "0.0")]
        public double dIndentValue { get; set; }

        [System.ComponentModel.DisplayName("闭运算参数")]
        [System.ComponentModel.Category("大颗粒")]
        [System.ComponentModel.Description("缩进值")]
        [NORNERIO.Define.PropertyOrder(8)]
        [System.ComponentModel.DefaultValue(typeof(double), "5")]
        public double dClosingValue { get; set; }

        /// <summary>
        /// Only 0 and 1 are described for this and nImageType; the int type itself allows any
        /// value.
        /// </summary>
        [System.ComponentModel.DisplayName("广义模式")]
        [System.ComponentModel.Category("大颗粒")]
        [System.ComponentModel.Description("广义模式0:关；1：开")]
        [NORNERIO.Define.PropertyOrder(9)]
        [System.ComponentModel.DefaultValue(typeof(int), "1")]
        public int nGeneralMode { get; set; }

        /// <summary>
        /// Per its description, 0 selects dark field and 1, the default, bright field.
        /// </summary>
        [System.ComponentModel.DisplayName("图像类型")]
        [System.ComponentModel.Category("大颗粒")]
        [System.ComponentModel.Description("图像模式0:暗场；1：明场")]
        [NORNERIO.Define.PropertyOrder(10)]
        [System.ComponentModel.DefaultValue(typeof(int), "1")]
        public int nImageType { get; set; }
        

    }
}
