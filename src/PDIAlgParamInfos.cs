/*
 * Pairs a ParamGross with a nested map shaped like GetPDIAlgParamList's result; both fields start
 * null.
 */
using System.Collections.Generic;
using NORNERIO.Define.Algo;
using NORNERIO.Define;

namespace NORNERIO.Algo.PDI
{
    public class PDIAlgParamInfos
    {
        public ParamGross m_paramGross = null;
        public Dictionary<string, Dictionary<string, object>> m_childAlgorithms = null;
    }
}
