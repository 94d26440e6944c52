/*
 * Plain data holder for two integer positions and a main and an else string.
 */
namespace TormeLia
{
    public class ParsedIf
    {
        public int endPos;
        public int elsePos;
        public string mainString;
        public string elseString;
    }
}
