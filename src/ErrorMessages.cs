/*
 * Maps integer result codes to message text: 0 reads OK and each negative code has its own
 * message; an unlisted code throws on indexer lookup.
 */
using System.Collections.Generic;

namespace NORNERIO.Algo.PDI
{
    public class ErrorMessages
    {
        public static Dictionary<int, string> infos = new Dictionary<int, string>()
        {
            {   0, "OK"                     },
            {  -1, "Inavailbe Params"       },
            {  -2, "Disable Inspect"        },
            {  -3, "Out of Mask"            },
            {  -4, "Disable Map Merge"      },
        };

    }
}
