// Stand-in for CyretixLib, the other detectors' library (not available here): the inspection type
// and the settings classes with just the switches that ChildAlgParams turns off.
namespace CyretixLib
{
    public class PWInspectionII
    {
    }

    public class ParamEpiWuHua
    {
        public bool bCheckWuHua { get; set; }
    }

    public class ParamHazeDetect
    {
        public bool EnableCrackDefect { get; set; }
    }

    public class ParamPitOrBump
    {
        public bool EnablePitOrBump { get; set; }
    }

    public class ParamSsShallowScratchB
    {
        public bool EnableScratchDefect { get; set; }
        public bool EnableCrackDefect { get; set; }
    }
}
