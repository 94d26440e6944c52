using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TormeLia
{
    public static class RichTextBoxExtension
    {
        /// <summary>
        /// Walks the document counting characters as the plain text of a RichTextBox would, so an
        /// offset from that text maps back to a TextPointer.
        /// </summary>
        public static TextPointer GetTextPointerAtOffset(this RichTextBox richTextBox, int offset)
        {
            var textPointer = richTextBox.Document.ContentStart;
            int charsCounted = 0; //keep track of the chars we have counted

            while (textPointer.CompareTo(richTextBox.Document.ContentEnd) < 0) //as long as we are not at the end of the flow document
            {
                switch (textPointer.GetPointerContext(LogicalDirection.Forward))
                {
                    case TextPointerContext.ElementEnd:
                        if (textPointer.GetAdjacentElement(LogicalDirection.Forward) is Paragraph)
                            charsCounted += 2; //for every paragraph we count + 2 (new line)
                        break;
                    case TextPointerContext.EmbeddedElement:
                        charsCounted += 1; //element counts as 1
                        break;
                    case TextPointerContext.Text:
                        var runLength = textPointer.GetTextRunLength(LogicalDirection.Forward);
                        // A whole run is skipped only while it stays short of the offset;
                        // otherwise the walk advances one symbol at a time so it stops on the
                        // exact character.
                        if (runLength > 0 && runLength + charsCounted < offset)
                        {
                            charsCounted += runLength; //count the chars
                            textPointer = textPointer.GetPositionAtOffset(runLength); //move to new position from where we can count more chars
                            if (charsCounted <= offset)
                                continue; //we still have not counted it all, so we need to count more (continue instead of break)
                        }
                        else
                            charsCounted += 1; //if runlength is 0 count 1 char 
                        break;
                }
                // Stops once the count passes the offset, so the returned pointer sits at the
                // position just reached.
                if (charsCounted > offset)
                    break; //we are done, so we now this position

                textPointer = textPointer.GetPositionAtOffset(1, LogicalDirection.Forward);
            }
            //Return our position
            return textPointer;
        }
    }
}
