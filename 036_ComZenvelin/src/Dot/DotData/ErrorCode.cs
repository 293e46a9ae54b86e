/*
 * Declares an empty internal class that has only a parameterless constructor.
 */
namespace Com.Zenvelin.Dot.DotData
{
    internal class ErrorCode
    {
        public ErrorCode()
        {
        }
    }
}
