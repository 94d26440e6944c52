/*
 * Holds the strings collected from a drop import, grouped into six kinds; Count is the sum of the
 * six list sizes, so it is zero only when every list is empty.
 */
using System.Collections.Generic;
namespace TormeLia
{
    public class DropImportResult
    {
        public List<string> templates = new List<string>();
        public List<string> scripts = new List<string>();
        public List<string> bvarmaps = new List<string>();
        public List<string> gaugelayouts = new List<string>();
        public List<string> desklayouts = new List<string>();
        public List<string> varEvents = new List<string>();

        public int Count { get { return templates.Count + scripts.Count + bvarmaps.Count + 
                                    gaugelayouts.Count + desklayouts.Count + varEvents.Count; } }
    }
}
