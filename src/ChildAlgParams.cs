using System;
using System.Collections.Generic;
using NORNERIO.Define;
using NORNERIO.Define.Algo;
using NORNERIO.Define.PSS;
using CyretixLib;

namespace NORNERIO.Algo.PDI
{
    /// <summary>
    /// 统一算法库的参数层，交由平台进行参数统一查获。
    /// </summary>
    public class ChildAlgParams: ICloneable
    {
        public ParamExternal m_paramExternal { get; set; }
        public ParamAlgMicro m_paramAlgMicro { get; set; }
        public ParamDLModel m_paramDLModel { get; set; }

        public NORNERIO.Define.Algo.ParamStain m_paramStain { get; set; }
        public CyretixLib.ParamEpiWuHua m_paramWuHua { get; set; }
        public CyretixLib.ParamHazeDetect m_paramHazeDetect { get; set; }
        public CyretixLib.ParamPitOrBump m_paramPitOrBump { get; set; }
        public CyretixLib.ParamSsShallowScratchB m_paramSsShallowScratchB { get; set; }
        public ParamLargeParticle m_paramLargeParticle { get; set; }

        /// <summary>
        /// Each entry holds the same object as the matching typed property. updateMemberValues keeps
        /// the two in step.
        /// </summary>
        public Dictionary<string, object> dicChildParams = null;


        private Dictionary<string, object> dicParams = null;
        /// <summary>
        /// Every detector setting is created here, so no property or dictionary entry starts out
        /// null.
        /// </summary>
        public ChildAlgParams()
        {
            m_paramExternal = new ParamExternal();
            m_paramAlgMicro = new ParamAlgMicro();
            m_paramDLModel = new ParamDLModel();

            m_paramStain = new NORNERIO.Define.Algo.ParamStain();
            m_paramWuHua = new CyretixLib.ParamEpiWuHua();
            m_paramHazeDetect = new CyretixLib.ParamHazeDetect();
            m_paramPitOrBump = new CyretixLib.ParamPitOrBump();
            m_paramSsShallowScratchB = new CyretixLib.ParamSsShallowScratchB();
            m_paramLargeParticle = new ParamLargeParticle();

            dicChildParams = new Dictionary<string, object>(){
                    { ALGNAMES.EXTERNAL    , m_paramExternal    },
                    { ALGNAMES.ALGMICRO    , m_paramAlgMicro    },
                    { ALGNAMES.DL          , m_paramDLModel     },                
                    { ALGNAMES.STAIN       , m_paramStain       },
                    { ALGNAMES.EPIWUHUA    , m_paramWuHua       },
                    { ALGNAMES.HAZEDETECT  , m_paramHazeDetect  },
                    { ALGNAMES.PITORBUMP   , m_paramPitOrBump   },
                    { ALGNAMES.SHALLOWSCRATCHB, m_paramSsShallowScratchB },   
                    { ALGNAMES.LARGEPARTICLE, m_paramLargeParticle },   
            };
        }

        /// <summary>
        /// Returns the named subset, holding this instance's own objects, so edits through the
        /// result change this instance. One dictionary is cleared and reused on each call, so an
        /// earlier result changes too.
        /// </summary>
        public Dictionary<string, object> updateParamList(string[] paramNames)
        {
            if (dicParams == null)
            {
                dicParams = new Dictionary<string, object>();
            }

            dicParams.Clear();
            foreach (string name in paramNames)
            {
                // Throws KeyNotFoundException for a name not in ALGNAMES, and ArgumentException if
                // a name repeats.
                dicParams.Add(name, dicChildParams[name]); //param list+ param
            }

            return dicParams;
        }

        /// <summary>
        /// Clears the switch of every detector whose settings are absent from the loaded subset, so
        /// that it stays off. The incoming settings may be this instance's own objects, as
        /// updateParamList(names) hands them out, so their switches are left alone.
        /// </summary>
        private void DisableAll(Dictionary<string, object> dicKeep)
        {
            if (!dicKeep.ContainsKey(ALGNAMES.DL)) m_paramDLModel.bEnableDL = false;
            if (!dicKeep.ContainsKey(ALGNAMES.EPIWUHUA)) m_paramWuHua.bCheckWuHua = false;
            if (!dicKeep.ContainsKey(ALGNAMES.HAZEDETECT)) m_paramHazeDetect.EnableCrackDefect = false;
            if (!dicKeep.ContainsKey(ALGNAMES.PITORBUMP)) m_paramPitOrBump.EnablePitOrBump = false;
            if (!dicKeep.ContainsKey(ALGNAMES.SHALLOWSCRATCHB)) m_paramSsShallowScratchB.EnableScratchDefect = false;
            if (!dicKeep.ContainsKey(ALGNAMES.SHALLOWSCRATCHB)) m_paramSsShallowScratchB.EnableCrackDefect = false;
            if (!dicKeep.ContainsKey(ALGNAMES.LARGEPARTICLE)) m_paramLargeParticle.Enable = false;
        }

        /// <summary>
        /// Replaces settings by key. Detectors left out of dicParams end up disabled.
        /// </summary>
        public void updateParamList(Dictionary<string, object> dicParams)
        {
            // This runs before the loop, so a detector left out is switched off on its old object.
            DisableAll(dicParams);
            foreach (string key in dicParams.Keys)
            {
                dicChildParams[key] = dicParams[key];
                // A value of the wrong type throws InvalidCastException here, after dicChildParams
                // has already stored it.
                updateMemberValues(key, dicParams[key]);
            }
        }

        private void updateMemberValues(string sParamName, object value)
        {
            if       (sParamName == ALGNAMES.EXTERNAL)       { m_paramExternal       = (ParamExternal)value;       } 
            else if  (sParamName == ALGNAMES.ALGMICRO)       { m_paramAlgMicro       = (ParamAlgMicro)value;       } 
            else if  (sParamName == ALGNAMES.DL)             { m_paramDLModel        = (ParamDLModel)value;        } 
            else if  (sParamName == ALGNAMES.STAIN)          { m_paramStain          = (NORNERIO.Define.Algo.ParamStain)value;          } 
            else if  (sParamName == ALGNAMES.EPIWUHUA)       { m_paramWuHua          = (CyretixLib.ParamEpiWuHua)value;       } 
            else if  (sParamName == ALGNAMES.HAZEDETECT)     { m_paramHazeDetect     = (CyretixLib.ParamHazeDetect)value;     } 
            else if  (sParamName == ALGNAMES.PITORBUMP)      { m_paramPitOrBump      = (CyretixLib.ParamPitOrBump)value;      } 
            else if  (sParamName == ALGNAMES.SHALLOWSCRATCHB){ m_paramSsShallowScratchB = (CyretixLib.ParamSsShallowScratchB)value; }
            else if  (sParamName == ALGNAMES.LARGEPARTICLE)  { m_paramLargeParticle  = (ParamLargeParticle)value;  }  
        }

        /// <summary>
        /// Reflection deep copy. Only public members are copied, so the private dicParams starts as
        /// null in the clone. DeepCopyHelper leaves dicChildParams empty, so its entries are copied
        /// here and the typed properties pointed at them.
        /// </summary>
        public object Clone()
        {
            ChildAlgParams clone = (ChildAlgParams)DeepCopyHelper.Copy(this);
            foreach (KeyValuePair<string, object> kv in dicChildParams)
            {
                clone.dicChildParams[kv.Key] = DeepCopyHelper.Copy(kv.Value);
                clone.updateMemberValues(kv.Key, clone.dicChildParams[kv.Key]);
            }
            return clone;
        }
    }
}
