/*
 * Builds default settings for three groups, AOI, Dark and PL, each taken from its own
 * ChildAlgParams and limited to that group's name list.
 */
using System.Collections.Generic;
using NORNERIO.Define;
using CyretixLib;

namespace NORNERIO.Algo.PDI
{
    public class PDIAlgParamsFactory
    {
        /// <summary>
        /// AOI lists all nine ALGNAMES keys, so its map holds every settings object.
        /// </summary>
        private static string[] AOIParamNames = new string[]{
              ALGNAMES.EXTERNAL,
              ALGNAMES.ALGMICRO,
              ALGNAMES.DL,
              ALGNAMES.STAIN,
              ALGNAMES.EPIWUHUA,
              ALGNAMES.HAZEDETECT,
              ALGNAMES.PITORBUMP,
              ALGNAMES.SHALLOWSCRATCHB,
              ALGNAMES.LARGEPARTICLE
        };
        /// <summary>
        /// A name repeated in a list would make updateParamList throw on Add; all names here are
        /// distinct.
        /// </summary>
        private static string[] DarkParamNames = new string[]{
              ALGNAMES.EXTERNAL,
              ALGNAMES.ALGMICRO,
              ALGNAMES.STAIN,
              ALGNAMES.LARGEPARTICLE,
        };
        private static string[] PLParamNames = new string[]{
              ALGNAMES.EXTERNAL,
              ALGNAMES.ALGMICRO,
              ALGNAMES.DL,
              ALGNAMES.STAIN,
        };
        private static Dictionary<string, Dictionary<string, object>> m_DIAlgParams = new Dictionary<string, Dictionary<string, object>>();

        public static Dictionary<string, Dictionary<string, object>> GetPDIAlgParamList()
        {
            // Each group gets its own instance because updateParamList clears and returns the same
            // map on every call; sharing one would leave AOI, Dark and PL all pointing at the PL
            // subset.
            ChildAlgParams aoiParams = new ChildAlgParams();
            ChildAlgParams darkParams = new ChildAlgParams();
            ChildAlgParams plParams = new ChildAlgParams();
            Dictionary<string, Dictionary<string, object>> dicRet = new Dictionary<string, Dictionary<string, object>>();

            dicRet.Add("AOI", aoiParams.updateParamList(AOIParamNames));
            dicRet.Add("Dark", darkParams.updateParamList(DarkParamNames));
            dicRet.Add("PL", plParams.updateParamList(PLParamNames));

            return dicRet;
        }


    }
}
