/*
 * Holds image size, scan layout, wafer geometry, a global mask and report settings as public
 * members that start at their type defaults.
 */
namespace NORNERIO.Algo.PDI
{
    public class ParamExternal
    {
        public string sModelConfigFile;
        public int nImgWidth;
        public int nImgHeight;
        public int nScanCount;
        public int nFrameCount;
        public int nOverlapSize;
        public double dPixelToMicron;    

        public int nWaferCenterX;//晶圆中心线X坐标
        public int nWaferCenterY;//晶圆中心线Y坐标
        public int nWaferRadiusX;//晶圆横向扫描半径
        public int nWaferRadiusY;//晶圆纵向扫描半径
        public int nWaferFlatAngle;
        public int nWaferFlatWidth;

        public int nWaferInvalid;

        public HalconDotNet.HObject hGlobalMask;//全局掩膜
        public bool bOriginalDetect;

        /// <summary>
        /// Auto-properties with public setters, which DeepCopyHelper copies just as it copies the
        /// public fields.
        /// </summary>
        public int nDirtyMaxTryCount { get; set; }
        public int nDirtyMaxBlobNum { get; set; }
        public int nDirtyTryDilateSize { get; set; }
        public string sReportPath;

    }
}
