namespace NORNERIO.Define.Algo
{
    /// <summary>
    /// The stain detector's settings. The detector lives outside this library and no member is
    /// read here.
    /// </summary>
    public class ParamStain
    {
    }
}
