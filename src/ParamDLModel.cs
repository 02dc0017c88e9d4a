/*
 * Names the configuration files for the deep-learning model and for chipping detection, plus a
 * switch that turns deep learning on. Each initializer equals its DefaultValue, so a new instance
 * starts at its defaults.
 */
using NORNERIO.Define;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NORNERIO.Algo.PDI
{
    [TypeConverter(typeof(PropertySorter))]
    public class ParamDLModel : Param
    {

        [DisplayName("模型参数")]
        [Category("ModelParam")]
        [Description("模型参数,PWConfig_DIC.ini")]
        [PropertyOrder(0)]
        [DefaultValue("PWConfig_DIC.ini")]
        public string ModelConfigFile { get; set; } = @"PWConfig_DIC.ini";


        [DisplayName("缺角参数")]
        [Category("ModelParam")]
        [Description("缺角参数,ChippingConfig_DIC.ini")]
        [PropertyOrder(1)]
        [DefaultValue("ChippingConfig_DIC.ini")]
        public string ChippingConfigFile { get; set; } = @"ChippingConfig_DIC.ini";


        /// <summary>
        /// Shares PropertyOrder 0 with ModelConfigFile.
        /// </summary>
        [DisplayName("是否打开")]
        [Category("ModelParam")]
        [Description("是否打开深度学习，默认打开(true)")]
        [PropertyOrder(0)]
        [DefaultValue(true)]
        public bool bEnableDL { get; set; } = true;
    }
}
