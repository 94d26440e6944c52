/*
 * Turns gauge expressions into numbers, visibility flags and display strings by putting live
 * variable values into RPN scripts and running them through RPNParser. ReplaceVariables is the
 * shared first step. It resolves each listed variable name from the data block in sus (found
 * through the name-to-id maps), from script code, or from the SimVarCache tables, and inserts the
 * value as invariant-culture text or a quoted string. The Get*Value methods then evaluate that
 * text. GetStringValue and GetStringValueNew walk '%'-delimited markers for formatted fields and
 * for {if}/{else}/{end} and {case} blocks, using ParseIf and ParseCase to split blocks and
 * recursing into the chosen branch. UpdateData must supply the data block and maps before A:, P:
 * and E: variables can resolve; two further helpers convert GDI+ bitmaps into WPF image sources.
 */
using TormeLia.Scripting;
using TormeLia.SaitekPanels.XmlConfiguration;
using XmlConfiguration = TormeLia.SaitekPanels.XmlConfiguration;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Globalization;

namespace TormeLia.VirtualGauges
{
    /// <summary>
    /// Per-instance state is the latest data block and the two name-to-id maps set by UpdateData,
    /// plus an en-US number format used for formatted numeric output.
    /// </summary>
    public class GaugeHelper
    {
        /// <summary>
        /// Pack = 1 puts the fields back to back with no padding: six 8-byte doubles followed by a
        /// fixed 32-byte ANSI string, 80 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct mainDataStruct {
            public double latitude;
            public double longitude;
            public double altitude;
            public double altAGL;
            public double heading;
            public double ias;
            /// <summary>
            /// Marshalled inline as a fixed 32-character ANSI buffer rather than as a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string currWp;
        }

        /// <summary>
        /// One numeric slot: a 4-byte id followed by an 8-byte double, 12 bytes with Pack = 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct SingleValVar {
            public uint id;
            public double value;
        }
        /// <summary>
        /// One string slot: a 4-byte id followed by an inline 256-character ANSI buffer, 260 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct SingleStrVar {
            public uint id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string str;
        }

        /// <summary>
        /// A fixed 600 slots, 600 × 12 = 7200 bytes; GetValueFromSus scans them linearly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct varValDataStruct {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 600)]
            public SingleValVar[] vals;
        }
        /// <summary>
        /// A fixed 25 slots, 25 × 260 = 6500 bytes; GetStringFromSus scans them linearly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct varStrDataStruct {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            public SingleStrVar[] strs;
        }

        /// <summary>
        /// Complete block in sequence: 80 + 7200 + 6500 = 13780 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct variableDataStruct {
            public mainDataStruct maSus;
            public varValDataStruct vals;
            public varStrDataStruct strs;
        }

        /// <summary>
        /// Replaced as a whole by UpdateData. Its arrays are null until a populated block is
        /// assigned, and the lookup methods treat null as "not found".
        /// </summary>
        public variableDataStruct sus;
        /// <summary>
        /// Maps numeric A:/P:/E: variable names to slot ids in sus.vals; stringList does the same
        /// for string names and sus.strs.
        /// </summary>
        public Dictionary<string, UInt32> variableList;

        public Dictionary<string, UInt32> stringList;

        /// <summary>
        /// Releases the GDI bitmap handle that BmpToImageSource obtains from GetHbitmap.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// en-US gives '.' as the decimal separator, so formatted fields print 3.5 as "3.5"
        /// whatever the machine locale is.
        /// </summary>
        private CultureInfo culture;
        public NumberFormatInfo numberFormat;

        public GaugeHelper() {
            variableList = new Dictionary<string, uint>();
            stringList = new Dictionary<string, uint>();

            culture = new System.Globalization.CultureInfo("en-US");
            numberFormat = culture.NumberFormat;
        }

        /// <summary>
        /// The struct is copied by value, but its arrays and the two dictionaries are stored as
        /// shared references, so later changes the caller makes to them show through here.
        /// </summary>
        public void UpdateData(variableDataStruct sus, Dictionary<string, uint> variableList, Dictionary<string, uint> stringList) {
            this.sus = sus;
            this.variableList = variableList;
            this.stringList = stringList;
        }

        /// <summary>
        /// Substitutes variables into the RPN text, then evaluates it as a single number.
        /// </summary>
        public double GetDblValue(XmlConfiguration.Value val)
        {
            string scrStr = "";
            ReplaceVariables(val.RPN, val, out scrStr);
            // A name that ReplaceVariables could not resolve stays in the text and cannot be
            // parsed, so 0 is returned instead of evaluating. Only the L:, A:, E: and P: prefixes
            // are checked.
            if (scrStr.Contains("(L:") || scrStr.Contains("(A:") || scrStr.Contains("(E:") || scrStr.Contains("(P:"))
            {
                return 0;
            }
            RPNParser rpnParser = new RPNParser();
            return rpnParser.Parse(scrStr);
        }

        /// <summary>
        /// Same flow as GetDblValue, but evaluates a string script and returns "" when a variable
        /// is unresolved.
        /// </summary>
        public string GetStrValue(XmlConfiguration.Value val)
        {
            string scrStr = "";
            ReplaceVariables(val.RPN, val, out scrStr);

            if (scrStr.Contains("(L:") || scrStr.Contains("(A:") || scrStr.Contains("(E:") || scrStr.Contains("(P:"))
            {
                return "";
            }
            RPNParser rpnParser = new RPNParser();
            return rpnParser.ParseStringScript(scrStr);
        }

        public bool GetVisibleValue(XmlConfiguration.Value val)
        {
            string scrStr = "";
            // The appended if/els reduces any RPN result to 1 or 0. For example "(A:X) 5 >"
            // becomes "(A:X) 5 > if{ 1 } els{ 0 }".
            ReplaceVariables(val.RPN+" if{ 1 } els{ 0 }", val, out scrStr);
            if (scrStr.Contains("(L:") || scrStr.Contains("(A:") || scrStr.Contains("(E:") || scrStr.Contains("(P:"))
            {
                return false;
            }
            RPNParser rpnParser = new RPNParser();
            // Any nonzero result counts as visible; an unresolved variable makes the element
            // hidden.
            return (rpnParser.Parse(scrStr) == 0) ? false : true;
        }

        /// <summary>
        /// The first slot whose id matches wins. A null array and a missing id both give 0, so a
        /// missing variable reads as zero.
        /// </summary>
        public double GetValueFromSus(UInt32 varIndex)
        {
            if (sus.vals.vals != null)
            {
                foreach (SingleValVar aval in sus.vals.vals)
                {
                    if (aval.id == varIndex)
                    {
                        return aval.value;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns null when no slot matches; ReplaceVariables turns that into an empty quoted
        /// string.
        /// </summary>
        public string GetStringFromSus(UInt32 varIndex)
        {
            if (sus.strs.strs != null)
            {
                foreach (SingleStrVar aval in sus.strs.strs)
                {
                    if (aval.id == varIndex)
                    {
                        return aval.str;
                    }
                }
            }
            return null;
        }



        /// <summary>
        /// Renders text with markers of the form "%expr%!fmt!", "%expr%{if}A{else}B{end}" and
        /// "%expr%{case}{:0}A{:1}B{end}". Each expression has variables substituted and is
        /// evaluated on its own. Chosen branches are rendered by a recursive call.
        /// </summary>
        public string GetStringValue(XmlConfiguration.Value val)
        {
            // Also the path taken for a {case} with no matching label, whose branch RPN is null.
            if (val.RPN == null)
            {
                return "";
            }
            // Escaped "%%" pairs become "€€", which has the same length. Positions in formatString
            // therefore still line up with val.RPN, which is used at the end, and the '%' scan
            // skips these pairs. Both forms become a single '%' before returning.
            string formatString = val.RPN.Replace("%%", "€€");
            string result = "";

            // prePos is the opening '%' of the current marker; postPos is the first character not
            // yet copied to the result.
            int prePos = formatString.IndexOf('%');
            int postPos = 0;
            while (prePos >= 0)
            {
                if ((prePos - postPos) > 0)
                {
                    result += formatString.Substring(postPos, prePos - postPos);
                }
                // All three marker kinds are searched for after the opening '%'. If none is found,
                // the remaining text is treated as literal.
                int postIfPos = formatString.IndexOf("%{if}", prePos + 1);
                int postCasePos = formatString.IndexOf("%{case}", prePos + 1);
                int postFormatPos = formatString.IndexOf("%!", prePos + 1);
                if (postFormatPos > prePos || postIfPos > prePos || postCasePos > prePos)
                {
                    // found format string
                    if (postIfPos > 0 || postCasePos > 0)
                    {
                        // An {if} found anywhere later takes precedence over {case}, and either
                        // takes precedence over a "%!" format.
                        if (postIfPos > 0)
                        {
                            // ParseIf receives the text starting at "{if}"; its endPos is the
                            // index of "{end}" within that text.
                            ParsedIf parsedIf = ParseIf(formatString.Substring(postIfPos + 1));
                            // "{end}" starts at postIfPos + 1 + endPos and is 5 characters long,
                            // so postPos lands just after it. For example, postIfPos 10 and endPos
                            // 12 put "{end}" at 23–27 and postPos at 28.
                            postPos = postIfPos + parsedIf.endPos + 6;
                            // The condition expression is the text between the opening '%' and
                            // "%{if}".
                            string before = formatString.Substring(prePos + 1, postIfPos - prePos - 1);
                            ReplaceVariables(before, val, out before);
                            double beforeD = 0;
                            // A plain numeric literal is used directly; anything else is run as a
                            // script.
                            if (!Double.TryParse(before, NumberStyles.Any, CultureInfo.InvariantCulture, out beforeD))
                            {
                                // parse
                                RPNParser parserRPN = new RPNParser();
                                List<RPNAssignment> list = parserRPN.ParseScript(before);
                                if (list.Count > 0)
                                {
                                    foreach (RPNAssignment assign in list)
                                    {
                                        if (assign != null)
                                        {
                                            // When several assignments target "result", the last
                                            // one wins.
                                            if (assign.varEvtId.Equals("result"))
                                            {
                                                beforeD = assign.value;
                                            }
                                        }
                                    }
                                }
                            }
                            // The branch text is rendered recursively with the same variable list,
                            // so nested markers and variables inside it resolve too.
                            XmlConfiguration.Value subPanelInfoNewPg = new XmlConfiguration.Value();
                            subPanelInfoNewPg.variablesInRPN = val.variablesInRPN;
                            // Only exactly 1 selects the main branch; 0, 2 or -1 all select the
                            // else branch.
                            if (beforeD == 1)
                            {
                                subPanelInfoNewPg.RPN = parsedIf.mainString;
                            }
                            else
                            {
                                subPanelInfoNewPg.RPN = parsedIf.elseString;
                            }
                            result += GetStringValue(subPanelInfoNewPg);
                        }
                        else if (postCasePos > 0)
                        {
                            string before = formatString.Substring(prePos + 1, postCasePos - prePos - 1);
                            ReplaceVariables(before, val, out before);
                            double beforeD = 0;
                            if (!Double.TryParse(before, NumberStyles.Any, CultureInfo.InvariantCulture, out beforeD))
                            {
                                // parse
                                RPNParser parserRPN = new RPNParser();
                                List<RPNAssignment> list = parserRPN.ParseScript(before);
                                if (list.Count > 0)
                                {
                                    foreach (RPNAssignment assign in list)
                                    {
                                        if (assign != null)
                                        {
                                            if (assign.varEvtId.Equals("result"))
                                            {
                                                beforeD = assign.value;
                                            }
                                        }
                                    }
                                }
                            }
                            XmlConfiguration.Value subPanelInfoNewPg = new XmlConfiguration.Value();
                            subPanelInfoNewPg.variablesInRPN = val.variablesInRPN;
                            // The selector is rounded with Convert.ToInt32 before ParseCase looks
                            // for the matching label.
                            ParsedIf parsedIf = ParseCase(formatString.Substring(postCasePos + 1), Convert.ToInt32(beforeD));
                            postPos = postCasePos + parsedIf.endPos + 8;
                            subPanelInfoNewPg.RPN = parsedIf.mainString;
                            result += GetStringValue(subPanelInfoNewPg);
                        }
                    }
                    else if (postFormatPos > 0)
                    {
                        // The spec runs from after "%!" to the next '!'; for example "%!05.2f!"
                        // gives "05.2f". A spec ending in 's' is shown as text; 'f' and 'd' are
                        // numeric.
                        string formatStr = formatString.Substring(postFormatPos + 2, formatString.IndexOf('!', postFormatPos + 2) - postFormatPos - 2);
                        string before = formatString.Substring(prePos + 1, postFormatPos - prePos - 1);
                        string tmpResult = "";
                        if (formatStr.EndsWith("s"))
                        {
                            // no formatting for string
                            ReplaceVariables(before, val, out tmpResult);
                            string strTmp = "";
                            // parse
                            RPNParser parserRPN = new RPNParser();
                            List<RPNAssignment> list = parserRPN.ParseScript(tmpResult);
                            if (list.Count > 0)
                            {
                                foreach (RPNAssignment assign in list)
                                {
                                    if (assign != null)
                                    {
                                        if (assign.varEvtId.Equals("result"))
                                        {
                                            // Every "result" assignment's string is concatenated.
                                            strTmp += assign.strValue;
                                        }
                                    }
                                }
                            }
                            // now elongate
                            string lenghtStr = formatStr.Substring(0, formatStr.Length - 1);
                            // Digits before 's' set a minimum width, left-padded with spaces; for
                            // example "6s" with "AB" gives "    AB". A non-numeric width throws,
                            // the exception is swallowed, and the text is appended unpadded.
                            if (lenghtStr.Length > 0)
                            {
                                try
                                {
                                    int len = Int32.Parse(lenghtStr);
                                    while (strTmp.Length < len)
                                    {
                                        strTmp = " " + strTmp;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            result += strTmp;
                        }
                        else if (ReplaceVariables(before, val, out tmpResult))
                        {
                            // Reached only when ReplaceVariables inserted no string value, so the
                            // expression is evaluated to a number.
                            double beforeD = 0;
                            if (!Double.TryParse(tmpResult, NumberStyles.Any, CultureInfo.InvariantCulture, out beforeD))
                            {
                                // parse
                                RPNParser parserRPN = new RPNParser();
                                List<RPNAssignment> list = parserRPN.ParseScript(tmpResult);
                                if (list.Count > 0)
                                {
                                    foreach (RPNAssignment assign in list)
                                    {
                                        if (assign != null)
                                        {
                                            if (assign.varEvtId.Equals("result"))
                                            {
                                                beforeD = assign.value;
                                            }
                                        }
                                    }
                                }
                            }
                            // Any exception while formatting is swallowed. A malformed spec then
                            // adds nothing to the result beyond a '+' already written.
                            try
                            {
                                if (formatStr.EndsWith("f"))
                                {
                                    string beforeFormat = formatStr.Substring(0, formatStr.Length - 1);
                                    // A leading '+' writes an explicit '+' for positive values
                                    // only; zero gets none, and negatives get '-' from the number
                                    // format.
                                    if (beforeFormat.StartsWith("+"))
                                    {
                                        if (beforeD > 0)
                                        {
                                            result += "+";
                                        }
                                        beforeFormat = beforeFormat.Substring(1);
                                    }
                                    // A leading '0' requests zero padding. "05.2f" becomes "5.2",
                                    // which builds "{0,5:00000.00}", so 3.14159 prints "00003.14".
                                    if (beforeFormat.Length >= 2 && beforeFormat[0] == '0' && beforeFormat[1] != '.')
                                    {
                                        beforeFormat = beforeFormat.Substring(1);
                                        string[] beforeFormatSplit = beforeFormat.Split('.');
                                        if (beforeFormatSplit.Length == 2)
                                        {
                                            string stringFormat = "{0," + beforeFormatSplit[0] + ":";
                                            for (int i = 0; i < Int32.Parse(beforeFormatSplit[0]); i++)
                                            {
                                                stringFormat += "0";
                                            }
                                            stringFormat += ".";
                                            for (int i = 0; i < Int32.Parse(beforeFormatSplit[1]); i++)
                                            {
                                                stringFormat += "0";
                                            }
                                            stringFormat += "}";
                                            result += String.Format(numberFormat, stringFormat, beforeD);
                                        }
                                    }
                                    else
                                    {
                                        // Without zero padding, "4.1f" builds "{0,4:###.0}". 3.14
                                        // prints " 3.1", and 0.5 prints "  .5" because '#' writes
                                        // no leading zero.
                                        if (beforeFormat[1] != '.')
                                        {
                                            beforeFormat = beforeFormat.Substring(1);
                                        }
                                        string[] beforeFormatSplit = beforeFormat.Split('.');
                                        if (beforeFormatSplit.Length == 2)
                                        {
                                            string stringFormat = "{0," + beforeFormatSplit[0] + ":###.";
                                            for (int i = 0; i < Int32.Parse(beforeFormatSplit[1]); i++)
                                            {
                                                stringFormat += "0";
                                            }
                                            stringFormat += "}";
                                            result += String.Format(numberFormat, stringFormat, beforeD);
                                        }
                                    }
                                }
                                else if (formatStr.EndsWith("d"))
                                {
                                    // Integer specs round with Convert.ToInt32, which rounds
                                    // halves to even, so 2.5 gives 2.
                                    string beforeFormat = formatStr.Substring(0, formatStr.Length - 1);
                                    if (beforeFormat.StartsWith("+"))
                                    {
                                        if (beforeD > 0)
                                        {
                                            result += "+";
                                        }
                                        beforeFormat = beforeFormat.Substring(1);
                                    }
                                    // A leading space pads with spaces. " 3d" with 7 gives "  7".
                                    if (beforeFormat.StartsWith(" "))
                                    {
                                        beforeFormat = beforeFormat.Substring(1);
                                        int length = Int32.Parse(beforeFormat);
                                        string stringFormat = Convert.ToInt32(beforeD).ToString(numberFormat);
                                        while (stringFormat.Length < length)
                                        {
                                            stringFormat = " " + stringFormat;
                                        }
                                        result += stringFormat;
                                    }
                                    else
                                    {
                                        // "03d" and "3d" both become "D3", giving "007" for 7 and
                                        // "-007" for -7.
                                        if (beforeFormat.StartsWith("0"))
                                        {
                                            beforeFormat = beforeFormat.Substring(1);
                                        }
                                        result += Convert.ToInt32(beforeD).ToString("D" + beforeFormat, numberFormat);
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // parse
                            RPNParser parserRPN = new RPNParser();
                            // The expression produced a string value, so its "result" string is
                            // appended with no width or numeric formatting applied.
                            List<RPNAssignment> list = parserRPN.ParseScript(tmpResult);
                            if (list.Count > 0)
                            {
                                foreach (RPNAssignment assign in list)
                                {
                                    if (assign != null)
                                    {
                                        if (assign.varEvtId.Equals("result"))
                                        {
                                            result += assign.strValue;
                                        }
                                    }
                                }
                            }
                        }
                        // Skips "%!", the spec and the closing '!'. For example, postFormatPos 8
                        // with "05.2f" gives 8 + 5 + 3 = 16.
                        postPos = postFormatPos + formatStr.Length + 3;

                    }
                    // Scanning resumes from the end of the marker just consumed.
                    if (postPos < formatString.Length)
                    {
                        prePos = formatString.IndexOf('%', postPos);
                    }
                    else
                    {
                        prePos = -1;
                    }
                }
                else
                {
                    // Ignore this %
                    prePos = -1;
                }
            }
            // The tail is taken from val.RPN, which lines up with formatString because of the
            // equal-length rewrite; its "%%" pairs are reduced by the Replace below.
            if (postPos < formatString.Length)
            {
                result += val.RPN.Substring(postPos);
            }
            result = result.Replace("%%", "%").Replace("€€", "%");

            return result;
        }

        /// <summary>
        /// Unlike GetStringValue, this substitutes variables once over the whole string before any
        /// marker is evaluated. Expressions then go to RPNParser.Parse, and string values arrive as
        /// quoted text.
        /// </summary>
        public string GetStringValueNew(XmlConfiguration.Value val)
        {
            string formatString = val.RPN.Replace("%%", "€€");
            ReplaceVariables(formatString, val, out formatString);
            return EvalDisplayString(formatString).Replace("%%", "%").Replace("€€", "%"); ;
        }

        /// <summary>
        /// Evaluates "%expr%!fmt!", "%expr%{if}…{end}" and "%expr%{case}…{end}" markers in text
        /// whose variables are already substituted. Any exception, such as a spec with no closing
        /// '!' or a block with no {end}, makes the whole result "ERR".
        /// </summary>
        private string EvalDisplayString(string dispStr)
        {
            if (dispStr == null)
            {
                return "";
            }
            string result = "";

            try
            {
                int postPos = 0;
                string formatString = dispStr;
                int prePos = formatString.IndexOf("%");
                while (prePos >= 0)
                {
                    if ((prePos - postPos) > 0)
                    {
                        result += formatString.Substring(postPos, prePos - postPos);
                    }
                    // The closing '%' of the expression is expected right before a '!' or '{'. If
                    // the first '%' found is not followed by one of these, the search moves on
                    // once to the next '%'.
                    int formatEnd = formatString.IndexOf("%", prePos + 1);
                    if (formatString.Length > formatEnd && formatString[formatEnd + 1] != '!' && formatString[formatEnd + 1] != '{')
                    {
                        formatEnd = formatString.IndexOf("%", formatEnd + 1);
                    }
                    if (formatEnd > prePos)
                    {
                        string formatParam = formatString.Substring(prePos + 1, formatEnd - prePos - 1);
                        RPNParser parserRPN = new RPNParser();
                        // The number is used by f, d, {if} and {case}; the s format prints the
                        // expression text itself.
                        double value = parserRPN.Parse(formatParam);
                        string formatType = formatString.Substring(formatEnd + 1);
                        if (formatType.StartsWith("!"))
                        {
                            // format like f,3.3 or d,0x3
                            int formatTypeEndPos = formatType.IndexOf("!", 1);
                            string formatExpr = formatType.Substring(1, formatTypeEndPos - 1);
                            // formatEnd moves to the closing '!'. For example, a closing '%' at 10
                            // with "!04d!" gives formatExpr "04d" and formatEnd 10 + 3 + 2 = 15.
                            formatEnd += formatExpr.Length + 2;
                            if (formatExpr.EndsWith("f"))
                            {
                                string floatFormat = formatExpr.Substring(0, formatExpr.Length - 1);
                                if (floatFormat.StartsWith("+"))
                                {
                                    if (value > 0)
                                    {
                                        result += "+";
                                    }
                                    floatFormat = floatFormat.Substring(1);
                                }
                                // Same float rules as GetStringValue: "05.2f" gives "00003.14" for
                                // 3.14159, and "4.1f" gives " 3.1".
                                if (floatFormat.Length >= 2 && floatFormat[0] == '0' && floatFormat[1] != '.')
                                {
                                    floatFormat = floatFormat.Substring(1);
                                    string[] floatFormatSplit = floatFormat.Split('.');
                                    if (floatFormatSplit.Length == 2)
                                    {
                                        string stringFormat = "{0," + floatFormatSplit[0] + ":";
                                        for (int i = 0; i < Int32.Parse(floatFormatSplit[0]); i++)
                                        {
                                            stringFormat += "0";
                                        }
                                        stringFormat += ".";
                                        for (int i = 0; i < Int32.Parse(floatFormatSplit[1]); i++)
                                        {
                                            stringFormat += "0";
                                        }
                                        stringFormat += "}";
                                        result += String.Format(numberFormat, stringFormat, value);
                                    }
                                }
                                else
                                {
                                    if (floatFormat[1] != '.')
                                    {
                                        floatFormat = floatFormat.Substring(1);
                                    }
                                    string[] floatFormatSplit = floatFormat.Split('.');
                                    if (floatFormatSplit.Length == 2)
                                    {
                                        string stringFormat = "{0," + floatFormatSplit[0] + ":###.";
                                        for (int i = 0; i < Int32.Parse(floatFormatSplit[1]); i++)
                                        {
                                            stringFormat += "0";
                                        }
                                        stringFormat += "}";
                                        result += String.Format(numberFormat, stringFormat, value);
                                    }
                                }
                            }
                            else if (formatExpr.EndsWith("d"))
                            {
                                string intFormat = formatExpr.Substring(0, formatExpr.Length - 1);
                                string preFix = "";
                                int pad = 0;
                                try
                                {
                                    if (intFormat.StartsWith("+"))
                                    {
                                        if (value > 0)
                                        {
                                            result += "+";
                                        }
                                        intFormat = intFormat.Substring(1);
                                    }


                                    // "04d" zero-pads to width 4 and " 4d" space-pads. Any other
                                    // prefix, or a width that fails to parse, leaves pad at 0.
                                    if (intFormat.StartsWith("0"))
                                    {
                                        preFix = "0";
                                        pad = Int32.Parse(intFormat.Substring(1));
                                    }
                                    else if (intFormat.StartsWith(" "))
                                    {
                                        preFix = " ";
                                        pad = Int32.Parse(intFormat.Substring(1));
                                    }
                                }
                                catch
                                {
                                }
                                // The sign is removed before padding and written first, so -7
                                // gives "-0007" with "04d" and "-  7" with " 3d".
                                string valueString = Convert.ToInt32(value).ToString("D", numberFormat);
                                if (valueString.StartsWith("-"))
                                {
                                    result += "-";
                                    valueString = valueString.Substring(1);
                                }
                                while (valueString.Length < pad)
                                {
                                    valueString = preFix + valueString;
                                }
                                result += valueString;
                            }
                            else if (formatExpr.EndsWith("s"))
                            {
                                // Pads on the left or truncates the raw expression text to the
                                // width. With "4s", "AB" gives "  AB" and "ABCDEF" gives "ABCD".
                                string intFormat = formatExpr.Substring(0, formatExpr.Length - 1);
                                if (intFormat.Length > 0)
                                {
                                    try
                                    {
                                        int length = Int32.Parse(intFormat);
                                        while (formatParam.Length < length)
                                        {
                                            formatParam = " " + formatParam;
                                        }
                                        if (formatParam.Length > length)
                                        {
                                            formatParam = formatParam.Substring(0, length);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                result += formatParam;
                            }
                        }
                        else if (formatType.StartsWith("{if}"))
                        {
                            // sub if
                            ParsedIf parsedIf = ParseIf(formatType);
                            // formatType starts at formatEnd + 1, so the last character of "{end}"
                            // is at formatEnd + endPos + 5. For example, 10 + 12 + 5 = 27.
                            formatEnd += parsedIf.endPos + 5;
                            // Only exactly 1 selects the main branch; the branch text is evaluated
                            // recursively.
                            if (value == 1)
                            {
                                // if is true
                                result += EvalDisplayString(parsedIf.mainString);
                            }
                            else
                            {
                                // if is false
                                result += EvalDisplayString(parsedIf.elseString);
                            }

                        }
                        else if (formatType.StartsWith("{case}"))
                        {
                            // sub case
                            ParsedIf parsedIf = ParseCase(formatType, Convert.ToInt32(value));
                            formatEnd += parsedIf.endPos + 7;
                            // When no label matches, mainString is null and the recursive call
                            // returns "".
                            result += EvalDisplayString(parsedIf.mainString);

                        }
                    }
                    // Scanning resumes just after the consumed marker or closing '%'.
                    postPos = (formatEnd + 1);
                    if (postPos < formatString.Length)
                    {
                        prePos = formatString.IndexOf("%", formatEnd + 1);
                    }
                    else
                    {
                        prePos = -1;
                    }
                }
                if (postPos < formatString.Length)
                {
                    result += formatString.Substring(postPos);
                }

                // An empty rendering, for example an {if} whose chosen branch is empty, returns
                // the input text instead.
                if (result.Length == 0)
                {
                    return formatString;
                }
            }
            catch
            {
                result = "ERR";
            }
            return result;
        }

        /// <summary>
        /// Splits text that starts with "{if}" into its main and else parts by counting nested
        /// {if}/{end} pairs. Returns null when no matching {end} closes the block.
        /// </summary>
        private ParsedIf ParseIf(string ifstr)
        {
            ParsedIf result = new ParsedIf();
            int countOpenIf = 0;
            // Keeps the reads at i + 1 and i + 2 inside the string for the "{e…" checks.
            int ifStrLenMinEnd = ifstr.Length - 3;
            for (int i = 0; i < ifstr.Length; i++)
            {
                if (ifstr[i] == '{')
                {
                    if (i < ifstr.Length && ifstr[i + 1] == 'i')
                    {
                        countOpenIf++;
                    }
                    if (i < ifStrLenMinEnd && ifstr[i + 1] == 'e' && ifstr[i + 2] == 'n')
                    {
                        countOpenIf--;
                    }
                    // {else} is accepted only at depth 1, so an inner {else} belongs to its own
                    // nested {if}.
                    if (i < ifStrLenMinEnd && ifstr[i + 1] == 'e' && ifstr[i + 2] == 'l' && countOpenIf == 1)
                    {
                        // else found
                        result.mainString = ifstr.Substring(4, i - 4);
                        result.elsePos = i;
                    }
                    if (countOpenIf == 0)
                    {
                        //  end found
                        if (result.mainString == null)
                        {
                            // Without {else}, the main part runs from after "{if}" (4 characters)
                            // to {end}. "{if}ON{end}" gives mainString "ON" and endPos 6.
                            result.mainString = ifstr.Substring(4, i - 4);
                        }
                        else
                        {
                            // "{else}" is 6 characters long. "{if}A{else}B{end}" gives elsePos 5,
                            // endPos 12, mainString "A" and elseString "B".
                            result.elseString = ifstr.Substring(result.elsePos + 6, i - result.elsePos - 6);
                        }
                        result.endPos = i;
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the branch whose label matches index. "{case}{:0}OFF{:1}ON{end}" with index 1
        /// returns mainString "ON" and endPos 19. Nesting is not tracked: the first "{en" closes
        /// the case.
        /// </summary>
        private ParsedIf ParseCase(string ifstr, int index)
        {
            ParsedIf result = new ParsedIf();
            string indexStr = index.ToString();
            for (int i = 0; i < ifstr.Length; i++)
            {
                if (ifstr[i] == '{')
                {
                    if (result.mainString == null && i < ifstr.Length && ifstr[i + 1] == ':')
                    {
                        // found sub case
                        string caseStr = ifstr[i + 2].ToString();
                        if (ifstr[i + 3] != '}')
                        {
                            caseStr = ifstr[i + 3].ToString();
                        }
                        // Branch text runs from after the label's '}' up to the next '{'; once a
                        // match is found, later labels are ignored.
                        if (caseStr.Equals(indexStr))
                        {
                            // found
                            while (i < ifstr.Length && ifstr[i] != '}')
                            {
                                i++;
                            }
                            i++;
                            result.mainString = "";
                            while (i < ifstr.Length && ifstr[i] != '{')
                            {
                                result.mainString += ifstr[i];
                                i++;
                            }
                        }
                    }
                    if (i < (ifstr.Length - 3) && ifstr[i + 1] == 'e' && ifstr[i + 2] == 'n')
                    {
                        //  end found
                        result.endPos = i;
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces every occurrence of each listed variable that appears in the text. Returns
        /// false if any string value was inserted; GetStringValue uses that to choose between
        /// numeric formatting and plain string output.
        /// </summary>
        public bool ReplaceVariables(string scriptString, XmlConfiguration.Value val, out string scriptStr)
        {
            bool doubleResult = true;
            // A null script is treated as empty, so substitution and the callers' checks still
            // run.
            scriptStr = scriptString == null ? "" : scriptString;
            if (val.variablesInRPN != null)
            {
                foreach (string v in val.variablesInRPN)
                {
                    if (scriptStr.Contains(v))
                    {
                        if (v.StartsWith("(A:") || v.StartsWith("(P:") || v.StartsWith("(E:")) {
                            // A:/P:/E: names containing "string" in any letter case are looked up
                            // as strings in stringList.
                            if (v.ToLower().Contains("string")) {
                                doubleResult = false;
                                // String and numeric A:/P:/E: variables that are not listed are
                                // left in place, which makes the Get*Value callers return a default.
                                UInt32 intVar;
                                if (stringList.TryGetValue(v, out intVar)) {
                                    string valStr = GetStringFromSus(intVar);
                                    scriptStr = scriptStr.Replace(v, "'" + (valStr == null ? "" : valStr) + "'");
                                }
                            }
                            else {
                                if (variableList.ContainsKey(v)) {
                                    UInt32 intVar = variableList[v];
                                    double dVal = GetValueFromSus(intVar);
                                    // Invariant culture keeps '.' as the decimal separator that
                                    // the RPN parser reads, so 1.5 becomes "1.5".
                                    scriptStr = scriptStr.Replace(v, dVal.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                }
                            }
                        }
                        else {
                            string code = null;

                            // An L: name containing '-' may have script code. "(L:My-Var, Number)"
                            // loses "(L:" and ")" and is cut at ',' to give "My-Var".
                            if (v.StartsWith("(L:") && v.Contains("-")) {
                                string varName = v.Substring(3, v.Length - 4);
                                // strip the free text - anything after ','
                                int pos = varName.IndexOf(",");
                                if (pos > 0) {
                                    varName = varName.Substring(0, pos);
                                }
                                code = Definitions.Instance.GetScriptCode(varName);
                            }
                            else if (v.StartsWith("(S:")) {
                                // For S: names the code is written inline between "(S:" and ")".
                                code = v.Substring(3, v.Length - 4);
                            }

                            // Code is run through ScriptHandler; a name containing ", String" asks
                            // for a string result, any other name for a double.
                            if (code != null && code.Length > 0) {
                                // evaluate the variable
                                // we don't check the return type, if it's a double then we'll get the value in both cases
                                if (v.Contains(", String")) {
                                    scriptStr = scriptStr.Replace(v, TormeLia.Scripting.ScriptHandler.Instance.GetRemoteScriptStringValue(code));
                                }
                                else {
                                    scriptStr = scriptStr.Replace(v, TormeLia.Scripting.ScriptHandler.Instance.GetRemoteScriptDoubleValue(code).ToString(System.Globalization.CultureInfo.InvariantCulture));
                                }
                            }
                            else {
                                TormeLia.LVarValue simVarVal;
                                // Local variables are checked before simulator variables, so a
                                // name present in both takes the local value.
                                if (TormeLia.SimVarCache.LocalVariables.TryGetValue(v, out simVarVal)) {
                                    // a local Saitek or an L variable
                                    if (simVarVal.strVal != null) {
                                        doubleResult = false;
                                        scriptStr = scriptStr.Replace(v, "'" + simVarVal.strVal + "'");
                                    }
                                    else {
                                        scriptStr = scriptStr.Replace(v, simVarVal.dVal.ToString(CultureInfo.InvariantCulture));
                                    }
                                }
                                else {
                                    if (TormeLia.SimVarCache.SimulatorVariablesByName.TryGetValue(v, out simVarVal)) {
                                        // a simulator simvar or a simulator var (K event)
                                        if (simVarVal.strVal != null) {
                                            doubleResult = false;
                                            scriptStr = scriptStr.Replace(v, "'" + simVarVal.strVal + "'");
                                        }
                                        else {
                                            scriptStr = scriptStr.Replace(v, simVarVal.dVal.ToString(CultureInfo.InvariantCulture));
                                        }
                                    }
                                    else if (v.Contains(", String")) {
                                        // Unknown names default to an empty quoted string or
                                        // "0.0", so the expression can still be parsed.
                                        scriptStr = scriptStr.Replace(v, "''");
                                    }
                                    else {
                                        scriptStr = scriptStr.Replace(v, "0.0");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return doubleResult;
        }

        /// <summary>
        /// GetHbitmap allocates a GDI handle that is freed in finally whether or not conversion
        /// succeeds; without DeleteObject each call would leak a GDI handle.
        /// </summary>
        public BitmapSource BmpToImageSource(Bitmap bitmap)
        {
            IntPtr intPtr = bitmap.GetHbitmap();

            try
            {
                // return as-is: to have the same appearance as in the Keypads
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(intPtr,
                System.IntPtr.Zero, System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally { DeleteObject(intPtr); }
        }

        //add this routine to support transparency for PNG button icons
        public BitmapImage PngToImageSource(Bitmap bitmap)
        {
            // Saving as PNG keeps the alpha channel, which a plain HBITMAP conversion would not
            // preserve.
            using (MemoryStream memory = new MemoryStream())
            {
                //assuming we are saving a PNG
                bitmap.Save(memory, ImageFormat.Png);
                // Rewinds the stream so the decoder reads from the first byte that Save wrote.
                memory.Position = 0;

                var bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                // OnLoad decodes the whole stream during EndInit, so the image stays usable after
                // the using block disposes the stream.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();
                return bitmapimage;
            }
        }

        /// <summary>
        /// Treats any name without '-' or a space as an event name: "XYZ_TOGGLE" gives true, "XYZ
        /// TOGGLE" false. A null argument throws.
        /// </summary>
        public static bool isKEvent(string evtStr)
        {
            if (evtStr.Contains("-") || evtStr.Contains(" "))
            {
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Result of ParseIf and ParseCase; positions are indexes into the string that was passed to
    /// them.
    /// </summary>
    public class ParsedIf
    {
        /// <summary>
        /// Index of the '{' that starts "{end}".
        /// </summary>
        public int endPos;
        /// <summary>
        /// Index of the '{' that starts "{else}"; set only by ParseIf.
        /// </summary>
        public int elsePos;
        /// <summary>
        /// Text of the true branch or of the selected case; null when no case label matched.
        /// </summary>
        public string mainString;
        /// <summary>
        /// Text after "{else}"; null when the block has no else part.
        /// </summary>
        public string elseString;
        public ParsedIf()
        {
        }
    }
}
