/*
 * Walks a directory tree and collects event expressions and tag values from every .js, .html and
 * .xml file. The first pass finds text that opens with a varHeaders entry and runs up to the next
 * ')'. It normalises that text, keeps one copy per case-insensitive spelling and records names
 * enclosed in '#' pairs in tagList. The same pass also turns <HTML_EVENT> contents into (>H:...)
 * entries. The second pass reads every file again and adds the contents of <tag>...</tag> for each
 * recorded name, so it must run after the first. tagList and checkedStrings are never cleared, so
 * a later scan on the same instance skips expressions found earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace TormeLia.SimConnectDefinitions
{
    public class MsfsHtmlEventFinder
    {
        /// <summary>
        /// ScanForEvents returns this list itself, so the list a caller holds is emptied and
        /// refilled by the next scan on this instance.
        /// </summary>
        List<string> retList = new List<string>();

        /// <summary>
        /// &amp;gt; is the HTML escape of '&gt;', so the last two entries match the escaped forms
        /// found in html and xml text.
        /// </summary>
        public static string[] varHeaders = { "(H:", "(B:", "(&gt;H:", "(&gt;B:" };
        List<string> tagList = new List<string>();
        List<string> checkedStrings = new List<string>();

        public List<string> ScanForEvents(string packagesPath)
        {
            // Any exception that escapes the scans, such as one from an invalid packagesPath, is
            // swallowed, and whatever was gathered so far is returned.
            try
            {
                retList.Clear();
                var startingDirectory = new DirectoryInfo( packagesPath);
                ScanFilesRecursivelyForVars(startingDirectory);
                ScanFilesRecursivelyForTags(startingDirectory);

            }
            catch
            {

            }
            return retList;
        }

        /// <summary>
        /// Scans depth first, so subdirectories are handled before this directory's own files. A
        /// file that fails to parse is logged and skipped, while a directory that cannot be listed
        /// is skipped silently.
        /// </summary>
        private void ScanFilesRecursivelyForVars(DirectoryInfo subPath)
        {
            try
            {
                var sDirectories = subPath.GetDirectories();
                foreach (var sDirectory in sDirectories)
                {
                    ScanFilesRecursivelyForVars(sDirectory);
                }
                var scriptFiles = subPath.GetFiles("*.js");
                foreach (var finf in scriptFiles)
                {
                    try
                    {
                        ScanTextFile(finf);
                    }
                    catch
                    {
                        Definitions.Instance.logIt("Error parsing file " + finf.FullName);
                    }

                }
                var htmlFiles = subPath.GetFiles("*.html");
                foreach (var finf in htmlFiles)
                {
                    try
                    {
                        ScanTextFile(finf);
                    }
                    catch
                    {
                        Definitions.Instance.logIt("Error parsing file " + finf.FullName);
                    }

                }
                var xmlFiles = subPath.GetFiles("*.xml");
                foreach (var finf in xmlFiles)
                {
                    try
                    {
                        ScanTextFile(finf);
                    }
                    catch
                    {
                        Definitions.Instance.logIt("Error parsing file " + finf.FullName);
                    }

                }

            }
            catch
            {
            }

        }

        /// <summary>
        /// Uses the same traversal as the variable pass but relies on tagList, which is complete
        /// only after that pass has covered the whole tree.
        /// </summary>
        private void ScanFilesRecursivelyForTags(DirectoryInfo subPath)
        {
            try
            {
                var sDirectories = subPath.GetDirectories();
                foreach (var sDirectory in sDirectories)
                {
                    ScanFilesRecursivelyForTags(sDirectory);
                }
                var scriptFiles = subPath.GetFiles("*.js");
                foreach (var finf in scriptFiles)
                {
                    try
                    {
                        ScanForTags(finf);
                    }
                    catch
                    {
                        Definitions.Instance.logIt("Error parsing file " + finf.FullName);
                    }

                }
                var htmlFiles = subPath.GetFiles("*.html");
                foreach (var finf in htmlFiles)
                {
                    try
                    {
                        ScanForTags(finf);
                    }
                    catch
                    {
                        Definitions.Instance.logIt("Error parsing file " + finf.FullName);
                    }

                }
                var xmlFiles = subPath.GetFiles("*.xml");
                foreach (var finf in xmlFiles)
                {
                    try
                    {
                        ScanForTags(finf);
                    }
                    catch
                    {
                        Definitions.Instance.logIt("Error parsing file " + finf.FullName);
                    }

                }

            }
            catch
            {
            }

        }


        private void ScanTextFile(FileInfo finf)
        {
            // The \\?\ prefix is the Windows extended-length path form, which lets paths longer
            // than the usual limit be read.
            string content = File.ReadAllText("\\\\?\\" + finf.FullName);

            foreach (string hdr in varHeaders)
            {
                ScanForHeader(content, hdr, retList);
            }
            int hTagIdx = content.IndexOf("<HTML_EVENT>");
            while (hTagIdx > 0)
            {
                int hTagEndIdx = content.IndexOf("</HTML_EVENT>", hTagIdx);
                // 12 is the length of <HTML_EVENT>, so <HTML_EVENT>Foo</HTML_EVENT> yields
                // (>H:Foo). If the closing tag is missing, Substring throws, and the caller's
                // per-file catch logs it.
                string hevent = content.Substring(hTagIdx + 12, hTagEndIdx - hTagIdx - 12);
                retList.Add("(>H:" + hevent + ")");
                hTagIdx = content.IndexOf("<HTML_EVENT>", hTagIdx + 1);

            }



        }

        void ScanForHeader(string content, string header, List<string> result)
        {
            int nextIdx = content.IndexOf(header);
            while (nextIdx > 0)
            {
                int eIdx = content.IndexOf(")", nextIdx);
                // Example with header (&gt;H: and text (&gt;H:Knob,Inc): the slice up to the first
                // ')' becomes (>H:Knob,Inc) after unescaping, then (>H:Knob, Inc) once a space is
                // inserted after the first comma.
                string ev = content.Substring(nextIdx, eIdx - nextIdx + 1);
                ev = ev.Replace("&gt;", ">");
                var locCln = ev.IndexOf(",");
                if (locCln > 0)
                {
                    if (ev[locCln + 1] != ' ')
                    {
                        ev = ev.Insert(locCln + 1, " ");
                    }
                }
                // For H: and B: events, add all the tags we might see.
                if (header.Contains("H") || header.Contains("B"))
                {
                    var cIdx = ev.IndexOf("#");
                    while (cIdx >= 0)
                    {
                        var cidxNxt = ev.IndexOf("#", cIdx + 1);
                        var tag = ev.Substring(cIdx + 1, cidxNxt - cIdx - 1);
                        if (!tagList.Contains(tag))
                        {
                            tagList.Add(tag);
                        }
                        cIdx = ev.IndexOf("#", cidxNxt + 1);
                    }
                }
                // Duplicates are judged case-insensitively across all files, and the first
                // spelling seen is the one kept.
                if (!checkedStrings.Contains(ev.ToLower()))
                {
                    checkedStrings.Add(ev.ToLower());
                    result.Add(ev);
                }
                nextIdx = content.IndexOf(header, nextIdx + 1);
            }
        }

        private void ScanForTags(FileInfo finf)
        {
            string content = File.ReadAllText("\\\\?\\" + finf.FullName);

            foreach (string tag in tagList)
            {
                ParseTags(finf, content, tag);
            }

        }

        private void ParseTags(FileInfo finf, string content, string tag)
        {
            string st = "<" + tag + ">";
            int tagLn = st.Length;
            string end = "</" + tag + ">";
            int idx = content.IndexOf(st);
            while (idx > 0)
            {
                var endIdx = content.IndexOf(end, idx);
                // For tag ID and the text <ID>3</ID>, this adds Tag ID <3>. Unlike the variable
                // pass, repeated values are not filtered.
                string ev = "Tag " + tag + " <" + content.Substring(idx + tagLn, endIdx - idx - tagLn) + ">";
                retList.Add(ev);
                idx = content.IndexOf(st, idx + 1);
            }

        }


    }
}
