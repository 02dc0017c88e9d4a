/*
 * Gathers in public fields the objects the PDI inspection code shares: the inspection object,
 * masks, calibration, identifiers and per-detector settings.
 */
using System.Collections.Generic;
using CyretixLib;
using HalconDotNet;

namespace NORNERIO.Algo.PDI
{
    public class PDIAlgParam
    {
        public CyretixLib.PWInspectionII m_PDIInspection = null;
        public Dictionary<int, List<long>> m_dicNewMicroDefectsIdx = new Dictionary<int, List<long>>();

        public MaskItem[] m_aMaskInfo = null;
        public HObject m_GlobalMask = null;
        public HObject m_GlobalMaskForCrack = null;
        public bool m_bTestOneImage = false; // for debug -> 单张重放
        public HTuple m_bAllOriginalTime = null; // for debug
        public string m_strPath = null;
        public Calibaration m_calibration = null;
        public string m_strID = null;//用于标识不同的工艺

        /// <summary>
        /// Created eagerly, so a new instance already holds ChildAlgParams' default set of all nine
        /// settings objects.
        /// </summary>
        public ChildAlgParams m_childAlgParams = new ChildAlgParams();
    }

}
