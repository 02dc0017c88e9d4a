using System;

namespace NORNERIO.Define
{
    /// <summary>
    /// Base class of the detector settings shown in the property editor.
    /// </summary>
    [Serializable]
    public class Param
    {
    }
}
