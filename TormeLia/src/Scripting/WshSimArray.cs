/*
 * Gives scripts COM-visible numeric and string arrays backed by a shared InternalStack property.
 * Each typed subclass forwards every operation unchanged to the stack after casting it to
 * NumericalStack or StringStack. The stack assigned must therefore match the subclass, or the cast
 * throws InvalidCastException on the first call. The arrays hold no state of their own.
 */
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;

namespace TormeLia.Scripting
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class WshSimArray : WshScriptVariable
    {
        /// <summary>
        /// Must be set before any method is called; the subclasses never create it and read it anew
        /// on each call.
        /// </summary>
        public InternalStack stack { get; set; }
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    public class WshSimNumArray : WshSimArray
    {
        /// <summary>
        /// Each member casts stack to NumericalStack on every call, so a numeric array whose stack
        /// is a StringStack fails at call time rather than at assignment.
        /// </summary>
        public void push(double val) { ((NumericalStack)stack).push(val); }
        public double pop() { return ((NumericalStack)stack).pop(); }
        public double peek() { return ((NumericalStack)stack).peek(); }
        public double get(int index) { return ((NumericalStack)stack).get(index); }
        public void set(int index, double val) { ((NumericalStack)stack).set(index, val); }
        public double sum() { return ((NumericalStack)stack).sum(); }
        public double avg() { return ((NumericalStack)stack).avg(); }
        public int findValue(double val) { return ((NumericalStack)stack).findValue(val); }
        public void clear() { ((NumericalStack)stack).clear(); }
        public int count() { return ((NumericalStack)stack).count(); }
        public void reverse() { ((NumericalStack)stack).reverse(); }
        public void sortasc() { ((NumericalStack)stack).sortasc(); }
        public void sortdesc() { ((NumericalStack)stack).sortdesc(); }
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    public class WshSimStringArray : WshSimArray
    {
        /// <summary>
        /// Same forwarding as WshSimNumArray with string values, including sum and avg, whose
        /// results come back as strings.
        /// </summary>
        public void push(string val) { ((StringStack)stack).push(val); }
        public string pop() { return ((StringStack)stack).pop(); }
        public string peek() { return ((StringStack)stack).peek(); }
        public string get(int index) { return ((StringStack)stack).get(index); }
        public void set(int index, string val) { ((StringStack)stack).set(index, val); }
        public string sum() { return ((StringStack)stack).sum(); }
        public string avg() { return ((StringStack)stack).avg(); }
        public int findValue(string val) { return ((StringStack)stack).findValue(val); }
        public void clear() { ((StringStack)stack).clear(); }
        public int count() { return ((StringStack)stack).count(); }
        public void reverse() { ((StringStack)stack).reverse(); }
        public void sortasc() { ((StringStack)stack).sortasc(); }
        public void sortdesc() { ((StringStack)stack).sortdesc(); }
    }
}
