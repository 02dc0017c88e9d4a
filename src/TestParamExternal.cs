/*
 * Declares an empty class with no fields, properties or methods.
 */
namespace NORNERIO.Algo.PDI
{
    public class TestParamExternal
    {
    }
}
