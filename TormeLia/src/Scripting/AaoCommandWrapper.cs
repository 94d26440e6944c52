/*
 * Declares an empty internal class with no members.
 */
namespace TormeLia.Scripting
{
    class AaoCommandWrapper
    {
    }
}
