/*
 * Static in-process text buffer kept apart from the system clipboard; it starts empty and GetText
 * returns the last value set.
 */
namespace TormeLia
{
    public static class InternalClipboard
    {
        private static string clipbardText = "";

        public static void Clear()
        {
            clipbardText = "";
        }

        public static void SetText(string txt)
        {
            clipbardText = txt;
        }

        public static string GetText()
        {
            return clipbardText;
        }
    }
}
