using System.Collections.Generic;

namespace TormeLia.Scripting
{
    /// <summary>
    /// The file format of exported scripts: ScriptExporter writes it with the XmlSerializer and the
    /// importer reads it back.
    /// </summary>
    public class ScriptList
    {
        public List<Script> scripts;
    }
}
