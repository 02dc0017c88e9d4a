/*
 * Holds the tunable settings for the micro defect detection step as plain auto-properties, grouped
 * by Category into general Micro settings, LAT settings and SNR settings. AlgorithmType chooses
 * between the local adaptive threshold method and the region signal-to-noise method. The LAT and
 * SNR groups each carry separate neighbourhood sizes and thresholds for light and dark defects. No
 * property has an initializer, so the DefaultValue attributes only describe defaults and do not
 * assign them when an instance is created.
 */
using NORNERIO.Define;
using NORNERIO.Define.Algo;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace NORNERIO.Algo.PDI
{
    [TypeConverter(typeof(PropertySorter))]
    public class ParamAlgMicro : Param
    {
        /// <summary>
        /// DefaultValue holds a value of the same enum type, so a grid can compare it with the
        /// current value to decide whether a reset is offered.
        /// </summary>
        [DisplayName("算法类型")]
        [Category("Micro参数")]
        [Description("算法类型,LAT:局部自适应阈值;RSNR:区域信噪比")]
        [PropertyOrder(1)]
        [DefaultValue(AlgorithmType.LAT)]
        public AlgorithmType AlgorithmType { get; set; }

        /// <summary>
        /// The minimum and maximum areas form the size range for light defects, 9 up to 100000000
        /// by default. The int literal in DefaultValue matches the int property, so a current value
        /// of 9 compares equal to the default; a long or double literal would box as another type
        /// and never compare equal.
        /// </summary>
        [DisplayName("亮缺陷最小面积")]
        [Category("Micro参数")]
        [Description("亮缺陷最小面积")]
        [PropertyOrder(2)]
        [DefaultValue(9)]
        public int LightMinArea { get; set; }

        [DisplayName("亮缺陷最大面积")]
        [Category("Micro参数")]
        [Description("亮缺陷最大面积")]
        [PropertyOrder(3)]
        [DefaultValue(100000000)]
        public int LightMaxArea { get; set; }

        /// <summary>
        /// The default count of 100000000 is well inside the int range, whose maximum is
        /// 2147483647.
        /// </summary>
        [DisplayName("亮缺陷最大数量")]
        [Category("Micro参数")]
        [Description("亮缺陷最大数量")]
        [PropertyOrder(4)]
        [DefaultValue(100000000)]
        public int LightDefectMaxNum { get; set; }

        /// <summary>
        /// Dark defects have their own area range and count limit, with the same defaults as the
        /// light ones, so the two can be tuned apart.
        /// </summary>
        [DisplayName("暗缺陷最小面积")]
        [Category("Micro参数")]
        [Description("暗缺陷最小面积")]
        [PropertyOrder(5)]
        [DefaultValue(9)]
        public int DarkMinArea { get; set; }

        [DisplayName("暗缺陷最大面积")]
        [Category("Micro参数")]
        [Description("暗缺陷最大面积")]
        [PropertyOrder(6)]
        [DefaultValue(100000000)]
        public int DarkMaxArea { get; set; }


        [DisplayName("暗缺陷最大数量")]
        [Category("Micro参数")]
        [Description("暗缺陷最大数量")]
        [PropertyOrder(7)]
        [DefaultValue(100000000)]
        public int DarkDefectMaxNum { get; set; }


        /// <summary>
        /// These four sizes belong to the morphology steps named in their labels: erosion filters
        /// noise, dilation joins separated parts, opening removes isolated noise and closing links
        /// nearby defects. Closing defaults to 5 and the others to 3. Orders jump from 7 to 12,
        /// which only affects grid placement.
        /// </summary>
        [DisplayName("腐蚀运算(过滤噪声)")]
        [Category("Micro参数")]
        [Description("腐蚀运算(过滤噪声)")]
        [PropertyOrder(12)]
        [DefaultValue(3)]
        public int DefectErodeSize { get; set; }


        [DisplayName("膨胀运算(连接分离)")]
        [Category("Micro参数")]
        [Description("膨胀运算(连接分离)")]
        [PropertyOrder(13)]
        [DefaultValue(3)]
        public int DefectDilateSize { get; set; }

        [DisplayName("开运算(过滤噪声)，过滤孤立的噪声")]
        [Category("Micro参数")]
        [Description("开运算(过滤噪声)，过滤孤立的噪声")]
        [PropertyOrder(14)]
        [DefaultValue(3)]
        public int DefectOpenSize { get; set; }

        [DisplayName("闭运算(连接分离)，连接附近的缺陷")]
        [Category("Micro参数")]
        [Description("闭运算(连接分离)，连接附近的缺陷")]
        [PropertyOrder(15)]
        [DefaultValue(5)]
        public int DefectCloseSize { get; set; }

        /// <summary>
        /// True means defects are merged first and then screened by energy.
        /// </summary>
        [DisplayName("先合并后再根据能量筛选")]
        [Category("Micro参数")]
        [Description("先合并后再根据能量筛选")]
        [PropertyOrder(17)]
        [DefaultValue(true)]
        public Boolean FilterDefectByEngeryAfterMerge { get; set; }

        /// <summary>
        /// The description makes this the distance for a second merge once oversized defects have
        /// been absorbed. It shares PropertyOrder 18 with EDGEExtendSize, so their relative order
        /// depends on how ties are sorted.
        /// </summary>
        [DisplayName("MergeDistanceForSuperSize")]
        [Category("Micro参数")]
        [Description("超大缺陷并入后再次合并距离")]
        [PropertyOrder(18)]
        [DefaultValue(0)]
        public int MergeDistanceForSuperSize { get; set; }


        [DisplayName("边缘膨胀距离")]
        [Category("Micro参数")]
        [Description("边缘膨胀距离，默认0")]
        [PropertyOrder(18)]
        [DefaultValue(0)]
        public int EDGEExtendSize { get; set; }

        [DisplayName("LATLightNSize")]
        [Category("LAT参数")]
        [Description("局部阈值算法,亮缺陷邻域尺寸")]
        [PropertyOrder(21)]
        [DefaultValue(500)]
        public int LATLightNSize { get; set; }

        /// <summary>
        /// DefaultValue(5.0f) is a float literal matching the float property; a double 5.0 would
        /// box as Double and not equal a float 5.
        /// </summary>
        [DisplayName("LATLightThrF")]
        [Category("LAT参数")]
        [Description("局部阈值算法,亮缺陷阈值")]
        [PropertyOrder(22)]
        [DefaultValue(5.0f)]
        public float LATLightThrF { get; set; }

        [DisplayName("LATDarkNSize")]
        [Category("LAT参数")]
        [Description("局部阈值算法,暗缺陷邻域尺寸")]
        [PropertyOrder(23)]
        [DefaultValue(500)]
        public int LATDarkNSize { get; set; }

        [DisplayName("LATDarkThrF")]
        [Category("LAT参数")]
        [Description("局部阈值算法,暗缺陷阈值")]
        [PropertyOrder(24)]
        [DefaultValue(5.0f)]
        public float LATDarkThrF { get; set; }


        /// <summary>
        /// Both stretch factors scale the interpolated image and default to 10. They share order 24
        /// with LATDarkThrF.
        /// </summary>
        [DisplayName("GLATDarkScaleFactor")]
        [Category("LAT参数")]
        [Description("插值图像拉伸系数")]
        [PropertyOrder(24)]
        [DefaultValue(10.0f)]
        public float GLATDarkScaleFactor { get; set; }


        [DisplayName("GLATLightScaleFactor")]
        [Category("LAT参数")]
        [Description("插值图像拉伸系数")]
        [PropertyOrder(24)]
        [DefaultValue(10.0f)]
        public float GLATLightScaleFactor { get; set; }


        /// <summary>
        /// Order 72 places this, together with RemoveBigDefect, after the other LAT entries.
        /// </summary>
        [DisplayName("LATType")]
        [Category("LAT参数")]
        [Description("LAT算法类型")]
        [PropertyOrder(72)]
        [DefaultValue(LATType.SAPERA)]
        public LATType LATType { get; set; }


        [DisplayName("RemoveBigDefect")]
        [Category("LAT参数")]
        [Description("是否剔除大块缺陷:默认去除")]
        [PropertyOrder(72)]
        [DefaultValue(true)]
        public bool RemoveBigDefect { get; set; }

        /// <summary>
        /// The SNR thresholds default to 3.5, against 5.0 for LAT.
        /// </summary>
        [DisplayName("RSNRLightNSize")]
        [Category("SNR参数")]
        [Description("信噪比算法,亮缺陷邻域尺寸")]
        [PropertyOrder(31)]
        [DefaultValue(500)]
        public int RSNRLightNSize { get; set; }

        [DisplayName("RSNRLightThrF")]
        [Category("SNR参数")]
        [Description("信噪比算法,亮缺陷阈值")]
        [PropertyOrder(32)]
        [DefaultValue(3.5f)]
        public float RSNRLightThrF { get; set; }

        [DisplayName("RSNRDarkNSize")]
        [Category("SNR参数")]
        [Description("信噪比算法,暗缺陷邻域尺寸")]
        [PropertyOrder(33)]
        [DefaultValue(500)]
        public int RSNRDarkNSize { get; set; }

        [DisplayName("RSNRDarkThrF")]
        [Category("SNR参数")]
        [Description("信噪比算法,暗缺陷阈值")]
        [PropertyOrder(34)]
        [DefaultValue(3.5f)]
        public float RSNRDarkThrF { get; set; }
    }
}
