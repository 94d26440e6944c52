using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace TormeLia.MsfsBvarHook
{
    /// <summary>
    /// Writes the layout.json of a simulator package: every file of the package (except
    /// layout.json and manifest.json) with its relative path, size and last write time, which the
    /// simulator needs to load files added to the package.
    /// </summary>
    public class CreateJson
    {
        private class LayoutEntry
        {
            public String path;
            public long size;
            public long date;
        }

        private class Layout
        {
            public List<LayoutEntry> content = new List<LayoutEntry>();
        }

        public void CreateFiles(String packageFolder)
        {
            DirectoryInfo root = new DirectoryInfo(packageFolder);
            Layout layout = new Layout();
            foreach (FileInfo f in root.GetFiles("*", SearchOption.AllDirectories))
            {
                String rel = f.FullName.Substring(root.FullName.Length).TrimStart('\\', '/').Replace('\\', '/');
                if (rel.Equals("layout.json", StringComparison.OrdinalIgnoreCase) || rel.Equals("manifest.json", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                layout.content.Add(new LayoutEntry() { path = rel, size = f.Length, date = f.LastWriteTimeUtc.ToFileTimeUtc() });
            }
            layout.content.Sort((a, b) => String.CompareOrdinal(a.path, b.path));
            File.WriteAllText(Path.Combine(root.FullName, "layout.json"), JsonConvert.SerializeObject(layout, Formatting.Indented));
        }
    }
}
