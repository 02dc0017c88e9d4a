/*
 * Defines the enumerations that the PDI code uses to pick a thresholding library, a detection
 * algorithm and a defect class.
 */
namespace NORNERIO.Algo.PDI
{
    public enum LATType
    {
        SAPERA,
        HALCON
    }
    public enum AlgorithmType : int
    {
        /// <summary>
        /// Each algorithm carries a Description attribute holding its display text. The int base
        /// lets values cast to and from integers, counting up from LAT = 0.
        /// </summary>
        [System.ComponentModel.Description("局部自适应阈值LAT")]
        LAT,
        [System.ComponentModel.Description("区域信噪比RSNR")]
        RSNR,
        [System.ComponentModel.Description("边缘检测EDGE")]
        EDGE,
        [System.ComponentModel.Description("RSNR+LAT")]
        RSNRLAT,
        [System.ComponentModel.Description("GLAT")]
        GLAT,
        [System.ComponentModel.Description("MicroLAT")]
        MLAT,
    }

    public enum DEFECTTYPE
    {
        NULL = 0,
        MACHINARYSCRATCH = 1,
        CLUSTER = 2,
        STAIN = 3,
        PIT = 4,
        BUMP = 5,
        PARTICLE = 6,//0光源灰度亮
        STAIN2 = 7,//1光源灰度暗
        PARTICLE2 = 8,
        CRACKCORNER = 9,
        ARTIFICALSCRATCH = 10,
        POLISHINGSCRATCH = 11,
        FOREIGNSCRATCH = 12,//外来物质划伤
        CRACK = 13, //裂纹
        BG = 14,
        /// <summary>
        /// Values are explicit and jump from 14 to 25, so a defect type is known by its number, not
        /// by its place in the declaration.
        /// </summary>
        LARGEPARTICLE = 25,//0光源灰度亮 + 大尺寸缺陷
        CENTERFOG = 26,//中心白雾
        ZHUAJIAOFOG = 27,//抓角白雾
        WHITEEDGEFOG = 28,//边缘白雾
        COMMONFOG = 29,//普通白雾
        PL_BRIGHT = 30,//PL缺陷 亮
        PL_DARK = 31,//PL缺陷 暗
        DFPARTICLE = 32,//DF颗粒
        MICROPIT = 33,
        PLPARTICLE = 34,//PL颗粒
    }
}
