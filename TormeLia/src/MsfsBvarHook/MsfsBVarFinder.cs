/*
 * Collects every *.xml file below the packages folder and scans each one twice. The first pass
 * gathers variable references, with each #tag# name found in B: variables. The second pass looks
 * up those tags as XML elements in every file. Results are kept in one list, and the
 * checkedStrings set drops duplicates.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TormeLia.MsfsBvarHook
{
    /// <summary>
    /// Walks the simulator's package folders and collects the B: variables (get and set form),
    /// the L:/A: variables used next to them and the "Tag name &lt;content&gt;" entries for the
    /// #tag# placeholders found in B: variables. LvarToBvarConfig sorts the result by prefix.
    /// </summary>
    public class MsfsBVarFinder
    {
        static readonly String[] varHeaders = { "(B:", "(>B:", "(&gt;B:", "(L:", "(A:" };
        List<String> retList = new List<String>();
        List<String> tagList = new List<String>();
        /// <summary>
        /// Holds the keys of entries already returned: lowercased variables, and tag entries as
        /// written.
        /// </summary>
        HashSet<String> checkedStrings = new HashSet<String>();

        public List<String> ScanForVars(String packagesPath)
        {
            // Only the result list is emptied here; tagList and checkedStrings keep what earlier
            // calls added.
            retList.Clear();
            DirectoryInfo start = new DirectoryInfo(packagesPath);
            List<FileInfo> files = new List<FileInfo>();
            CollectFiles(start, files);
            // Each file is read twice, because a tag found late in the first pass can still have
            // its values in a file scanned earlier.
            foreach (FileInfo f in files)
            {
                try
                {
                    String content = File.ReadAllText(f.FullName);
                    foreach (String hdr in varHeaders)
                    {
                        ScanForHeader(content, hdr);
                    }
                }
                catch
                {
                    // A file that cannot be read is logged and skipped, and the scan goes on.
                    Definitions.Instance.logIt("Error parsing file " + f.FullName);
                }
            }
            foreach (FileInfo f in files)
            {
                try
                {
                    String content = File.ReadAllText(f.FullName);
                    foreach (String tag in tagList)
                    {
                        ParseTags(content, tag);
                    }
                }
                catch
                {
                    Definitions.Instance.logIt("Error parsing file " + f.FullName);
                }
            }
            return retList;
        }

        /// <summary>
        /// Walks depth first, adding a folder's subfolder files before its own. A folder whose
        /// listing throws is skipped silently.
        /// </summary>
        private void CollectFiles(DirectoryInfo dir, List<FileInfo> files)
        {
            try
            {
                foreach (DirectoryInfo sub in dir.GetDirectories())
                {
                    CollectFiles(sub, files);
                }
                files.AddRange(dir.GetFiles("*.xml"));
            }
            catch
            {
            }
        }

        private void ScanForHeader(String content, String header)
        {
            int nextIdx = content.IndexOf(header);
            while (nextIdx >= 0)
            {
                // The variable runs up to the first closing parenthesis after the header, so
                // "(L:X,Number)" is taken whole.
                int eIdx = content.IndexOf(")", nextIdx);
                if (eIdx < 0)
                {
                    break;
                }
                String ev = content.Substring(nextIdx, eIdx - nextIdx + 1).Replace("&gt;", ">");
                int locCln = ev.IndexOf(",");
                // Adds a space after the first comma, so "(L:X,Number)" and "(L:X, Number)" become
                // the same entry. The comma can never be the last character, because ev ends with
                // ")".
                if (locCln > 0 && ev[locCln + 1] != ' ')
                {
                    ev = ev.Insert(locCln + 1, " ");
                }
                if (header.Contains("B:"))
                {
                    int cIdx = ev.IndexOf("#");
                    while (cIdx >= 0)
                    {
                        int cIdxNext = ev.IndexOf("#", cIdx + 1);
                        if (cIdxNext < 0)
                        {
                            break;
                        }
                        // For "(B:ENGINE_#ID#_SET)" this takes "ID". Pairs of # are read left to
                        // right.
                        String tag = ev.Substring(cIdx + 1, cIdxNext - cIdx - 1);
                        if (tag.Length > 0 && !tagList.Contains(tag))
                        {
                            tagList.Add(tag);
                        }
                        cIdx = ev.IndexOf("#", cIdxNext + 1);
                    }
                }
                // Deduplicates case-insensitively; the first spelling found is the one returned.
                if (checkedStrings.Add(ev.ToLower()))
                {
                    retList.Add(ev);
                }
                // Searches again from one past the last hit, so overlapping headers are still
                // found.
                nextIdx = content.IndexOf(header, nextIdx + 1);
            }
        }

        private void ParseTags(String content, String tag)
        {
            String st = "<" + tag + ">";
            String end = "</" + tag + ">";
            int idx = content.IndexOf(st);
            while (idx >= 0)
            {
                int endIdx = content.IndexOf(end, idx);
                if (endIdx < 0)
                {
                    break;
                }
                // For tag "ID" and "<ID>1</ID>" this gives "Tag ID <1>". The text between the tags
                // is taken unchanged.
                String ev = "Tag " + tag + " <" + content.Substring(idx + st.Length, endIdx - idx - st.Length) + ">";
                if (checkedStrings.Add(ev))
                {
                    retList.Add(ev);
                }
                idx = content.IndexOf(st, idx + 1);
            }
        }
    }
}
