/*
 * Names the string keys under which ChildAlgParams files each detector's settings object and
 * PDIAlgParamsFactory picks the subset for each group.
 */
namespace NORNERIO.Algo.PDI
{
    public class ALGNAMES
    {
        /// <summary>
        /// Static but not readonly, so reassigning one changes later lookups.
        /// </summary>
        public static string EXTERNAL = "External";      
        public static string ALGMICRO = "AlgMicro";
        public static string DL = "DeepLearning";

        public static string STAIN = "ParamStain";
        public static string EPIWUHUA = "ParamEpiWuHua";
        public static string HAZEDETECT = "ParamHazeDetect";
        public static string PITORBUMP = "ParamPitOrBump";
        public static string SHALLOWSCRATCHB = "ParamSsShallowScratchB";
        public static string LARGEPARTICLE = "ParamLargeParticle";
    }
}
