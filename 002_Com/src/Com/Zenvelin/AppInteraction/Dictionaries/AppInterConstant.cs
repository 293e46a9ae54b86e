/*
 * Declares an internal class with no members.
 */
namespace Com.Zenvelin.AppInteraction.Dictionaries
{
    class AppInterConstant
    {
    }
}
