/*
 * Writes a fixed SRGS XML grammar file named NatoNumbers.xml into the configured grammars folder.
 * It builds two public number rules from comma- and pipe-separated pattern strings held by the
 * shared Definitions profile. ExportGrammars is the single entry point and overwrites the file on
 * each run. It reads the profile's grammarsPath, NatoRecognitionPattern and
 * NumericRecognitionPattern when it is called, so they must be set first.
 */
using System;
using System.IO;
using System.Text;

namespace TormeLia.VoiceControl
{
    /// <summary>
    /// This class has the purpose to export voice grammars into speech recognition files
    /// </summary>
    public class AaoGrammarExporter
    {
        private Definitions profile = Definitions.Instance;

        public AaoGrammarExporter()
        {

        }

        public void ExportGrammars()
        {
            // Append is false, so any earlier file is replaced; Encoding.UTF8 makes the
            // StreamWriter put a byte order mark ahead of the XML declaration.
            using (var sw = new StreamWriter(Path.Combine(profile.grammarsPath, "NatoNumbers.xml"), false, System.Text.Encoding.UTF8))
            {
                sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>");
                sw.WriteLine("<grammar version=\"1.0\" xml:lang=\"en-US\" xmlns=\"http://www.w3.org/2001/06/grammar\" tag-format=\"semantics/1.0\" root=\"Main\">");
                sw.WriteLine("<!-- Defines an SRGS grammar for AAO voice phrases -->");
                sw.WriteLine("<rule id=\"Main\">");
                sw.WriteLine(" <item>Dummy Item</item>");
                sw.WriteLine("</rule>");
                sw.WriteLine("<rule id=\"AaoNatoNumbers\" scope=\"public\">");
                // The repeat attribute of 1-9 lets one utterance be a sequence of one to nine
                // single-number matches.
                sw.WriteLine(" <item repeat=\"1-9\"><ruleref uri=\"#AaoNatoNumber\"/></item>");
                sw.WriteLine("</rule>");
                sw.WriteLine("<rule id=\"AaoNatoNumber\" scope=\"public\">");
                sw.WriteLine(" <one-of>");
                // Commas separate groups and pipes separate alternative spoken forms within a
                // group, and every non-empty form becomes its own item in the one-of list. For
                // "a|b,,c" the comments read 1-1, 1-2, 3-1: empty forms are skipped without
                // advancing i, while nn still advances for the empty group.
                string[] natoNbr = profile.NatoRecognitionPattern.Split(',');
                int nn = 1;
                foreach (string item in natoNbr)
                {
                    int i = 1;
                    string[] natoNbrRow = item.Split('|');
                    foreach (string pattern in natoNbrRow)
                    {
                        if(pattern!=null && pattern.Length > 0)
                        {
                            sw.WriteLine("  <!-- " + nn.ToString() + "-" + i.ToString() + " -->");
                            sw.WriteLine("  <item> " + pattern + " </item>");
                            i++;
                        }
                    }
                    nn++;
                }
                sw.WriteLine(" </one-of>");
                sw.WriteLine("</rule>");

                sw.WriteLine("<rule id=\"AaoNumbers\" scope=\"public\">");
                sw.WriteLine(" <item repeat=\"1-9\"><ruleref uri=\"#AaoNumber\"/></item>");
                sw.WriteLine("</rule>");
                sw.WriteLine("<rule id=\"AaoNumber\" scope=\"public\">");
                sw.WriteLine(" <one-of>");
                // Same layout as the rule above, with nn reset so the numbering of this list
                // starts again at 1.
                string[] hexNbr = profile.NumericRecognitionPattern.Split(',');
                nn = 1;
                foreach (string item in hexNbr)
                {
                    int i = 1;
                    string[] hexNbrRow = item.Split('|');
                    foreach (string pattern in hexNbrRow)
                    {
                        if(pattern!=null && pattern.Length > 0)
                        {
                            sw.WriteLine("  <!-- " + nn.ToString() + "-" + i.ToString() + " -->");
                            sw.WriteLine("  <item> " + pattern + " </item>");
                            i++;
                        }
                    }
                    nn++;
                }
                sw.WriteLine(" </one-of>");
                sw.WriteLine("</rule>");

                sw.WriteLine("</grammar>");
            }
        }
    }

}
