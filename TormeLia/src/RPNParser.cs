/*
 * Evaluates postfix scripts whose tokens act on a number stack and a string stack. It returns a
 * number, a string, or the list of assignments and commands the script emitted. Each public entry
 * point resets the per-call stacks, turns the text into a token stack and hands it to evalrpn.
 * evalrpn dispatches each token to a small stack method and handles blocks by recursing on the
 * same token stack. Percent-delimited display templates are rendered by EvalDisplayString, which
 * calls InnerParse on the stacks already in use. Registers persist per instance, while global
 * registers, named arrays and maps live in RPNGlobal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using System.Linq;
using TormeLia.vMouseSdk;
using TormeLia.Scripting;
using TormeLia.SaitekPanels.XmlConfiguration;
using System.Diagnostics;

namespace TormeLia
{
    public class RPNParser
    {
        /// <summary>
        /// Only space and tab separate tokens. A line break stays inside the token it touches, so a
        /// script split over lines needs a blank or tab at each line end.
        /// </summary>
        private char[] sp = new char[] { ' ', '\t' };
        /// <summary>
        /// Operand stack for numbers. The public parse methods replace it on every call, while
        /// InnerParse and the template helpers keep using whatever the running script left on it.
        /// </summary>
        private Stack<double> dblStack;
        /// <summary>
        /// String operand stack, reset and shared in the same way as dblStack; ParseStringScript
        /// returns its top entry.
        /// </summary>
        private Stack<string> strStack;
        /// <summary>
        /// Assignments and commands emitted during evaluation, in emission order. ParseScript
        /// returns this same list object, with a trailing "result" entry when values remain.
        /// </summary>
        private List<RPNAssignment> assiList;
        /// <summary>
        /// Nodes built by ParseGaugeText. ParseString creates a fresh list on every call, with the
        /// node it returns as the first element.
        /// </summary>
        private List<ConditionalFormatting> condStrStack;
        /// <summary>
        /// Names of selected internal arrays. A "(NUMARR:...)" or "(STRARR:...)" command pushes a
        /// name, and the next array operation that reaches GetCurrentStack pops it, so one
        /// selection serves one operation.
        /// </summary>
        private Stack<string> stackStack;
        /// <summary>
        /// Names of selected hash maps, pushed by "(HASHMAP:...)" and popped one per map operation
        /// by GetCurrentHashMap.
        /// </summary>
        private Stack<string> mapStack;
        /// <summary>
        /// Tokens that matched no operator, plus rejected assignments and array or map commands
        /// with the wrong number of parts. Unknown tokens are added only when not yet present,
        /// which also limits their logging to the first occurrence.
        /// </summary>
        public List<string> errorOps = new List<string>();
        /// <summary>
        /// Scripts whose evaluation threw. A script text is added only once, so it is logged only
        /// the first time it fails, until ResetErrors clears the list.
        /// </summary>
        public List<string> errStrs = new List<string>();

        /// <summary>
        /// Local number registers used by "sN", "spN" and "lN"; N must be 0 to 99 or the whole
        /// parse aborts. They belong to the instance and survive between Parse calls, so a value
        /// stored by one script can be loaded by a later one.
        /// </summary>
        private double[] registers = new double[100];
        /// <summary>
        /// Local string registers used by "ssN", "sspN" and "slN", with the same range and lifetime
        /// as registers. A slot never stored holds null.
        /// </summary>
        private string[] stringRegisters = new string[100];
        /// <summary>
        /// Shared by "rnd" and "rndsel{". The seed is only the millisecond part of the current
        /// time, a value from 0 to 999.
        /// </summary>
        private Random rand = new Random(DateTime.Now.Millisecond);

        /// <summary>
        /// Multiplying degrees by this gives radians, so 180 becomes π. The float literal 180f is
        /// exact, so the factor is π/180 in double arithmetic.
        /// </summary>
        private const double degToRadFactor = Math.PI / 180f;
        private const double radToDegFactor = 180f / Math.PI;
        /// <summary>
        /// Full turn used by RnorStack to fold angles into [0, 2π).
        /// </summary>
        private const double twoPi = 2 * Math.PI;

        /// <summary>
        /// When set, script failures and unknown tokens are written through
        /// Definitions.Instance.logIt.
        /// </summary>
        private bool logOutput;
        /// <summary>
        /// When set, the array and map commands in ProcessCommand neither create nor select
        /// anything, so later array and map operations in the script see no selection.
        /// </summary>
        private bool validationMode;

        /// <summary>
        /// validationMode keeps its default of false.
        /// </summary>
        public RPNParser()
        {
            logOutput = false;
        }


        /// <summary>
        /// Both flags are private and set only here, so they stay fixed for the lifetime of the
        /// instance.
        /// </summary>
        public RPNParser(bool logOutput, bool validationMode)
        {
            this.logOutput = logOutput;
            this.validationMode = validationMode;
        }


        /// <summary>
        /// Clearing both lists lets every failing script and unknown token be recorded and logged
        /// again. With Definitions.Instance.TestRpnCommands set, unknown tokens will again throw on
        /// their first occurrence.
        /// </summary>
        public void ResetErrors()
        {
            errorOps.Clear();
            errStrs.Clear();
        }


        /// <summary>
        /// Evaluates a script and returns the number on top of the number stack. It returns 0 when
        /// that stack ends empty or when the script threw; an exception stops evaluation at the
        /// failing token, and the result stays 0 even if numbers were already pushed.
        /// </summary>
        public double Parse(string rpnString)
        {
            double result = 0;
            // A null script is treated like an empty one, which evaluates to 0.
            string rp = rpnString ?? "";
            try
            {
                // Puts a blank after every "{" and before every "}", so block openers such as
                // "if{" end their token and a lone closing brace becomes a "}" token. Text glued
                // after a brace, as in "}next", stays one token. The doubled blanks this creates
                // only yield empty tokens, which evalrpn skips.
                rp = rp.Replace("{", "{ ");
                rp = rp.Replace("}", " }");

                string[] temp = rp.Split(sp);
                // The Stack constructor pushes the array in order, so reversing it first leaves
                // the first script token on top and Pop yields tokens left to right.
                Array.Reverse(temp);
                Stack<string> tks = new Stack<string>(temp);

                // Fresh operand stacks per call. Registers, the error lists and everything kept in
                // RPNGlobal are not reset.
                dblStack = new Stack<double>();
                strStack = new Stack<string>();
                stackStack = new Stack<string>();
                mapStack = new Stack<string>();
                assiList = new List<RPNAssignment>();
                evalrpn(tks);
                // Only the top value is the result; anything below it is discarded with the stack.
                if (dblStack.Count > 0)
                {
                    result = dblStack.Pop();
                }
            }
            catch(Exception e)
            {
                // The first failure of a given script text is recorded and optionally logged;
                // later failures of the same text are silent.
                if (!errStrs.Contains(rpnString))
                {
                    errStrs.Add(rpnString);
                    if (logOutput)
                    {
                        Definitions.Instance.logIt("RPN parse error " + e.Message + " <" + rpnString + ">");
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Runs the same evaluation as Parse but returns the top of the string stack. It returns ""
        /// when that stack ends empty or when the script threw.
        /// </summary>
        public string ParseStringScript(string rpnString)
        {
            string result = "";
            string rp = rpnString ?? "";
            try
            {
                rp = rp.Replace("{", "{ ");
                rp = rp.Replace("}", " }");

                string[] temp = rp.Split(sp);
                Array.Reverse(temp);
                Stack<string> tks = new Stack<string>(temp);

                dblStack = new Stack<double>();
                strStack = new Stack<string>();
                stackStack = new Stack<string>();
                mapStack = new Stack<string>();
                assiList = new List<RPNAssignment>();
                evalrpn(tks);
                if (strStack.Count > 0)
                {
                    result = strStack.Pop();
                }
            }
            catch (Exception e)
            {
                if (!errStrs.Contains(rpnString))
                {
                    errStrs.Add(rpnString);
                    if (logOutput)
                    {
                        Definitions.Instance.logIt("RPN parse error " + e.Message + " <" + rpnString + ">");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Evaluates a nested expression from a display template on the stacks of the running
        /// script, without resetting them. Values the outer script pushed earlier are visible to
        /// the expression, and the returned value is popped from that shared stack. Exceptions are
        /// swallowed and give 0, so a failing template part does not end the outer script.
        /// </summary>
        private double InnerParse(string rpnString)
        {
            double result = 0;
            string rp = rpnString ?? "";
            try
            {
                rp = rp.Replace("{", "{ ");
                rp = rp.Replace("}", " }");
                string[] temp = rp.Split(sp);
                Array.Reverse(temp);
                Stack<string> tks = new Stack<string>(temp);
                // Assignments emitted by the nested expression are appended to the same assiList
                // as those of the outer script.
                evalrpn(tks);
                if (dblStack.Count > 0)
                {
                    result = dblStack.Pop();
                }
            }
            catch
            {
                // nothing to do
            }
            return result;
        }


        /// <summary>
        /// String counterpart of InnerParse. It uses the same shared stacks and removes and returns
        /// the top string, or returns "" on an empty stack or any exception.
        /// </summary>
        private string InnerStringParse(string rpnString)
        {
            string result = "";
            string rp = rpnString ?? "";
            try
            {
                rp = rp.Replace("{", "{ ");
                rp = rp.Replace("}", " }");
                string[] temp = rp.Split(sp);
                Array.Reverse(temp);
                Stack<string> tks = new Stack<string>(temp);
                evalrpn(tks);
                if (strStack.Count > 0)
                {
                    result = strStack.Pop();
                }
            }
            catch
            {
                // nothing to do
            }
            return result;
        }


        /// <summary>
        /// Evaluates a script for what it emits and returns assiList, the assignments and commands
        /// in emission order. After an exception the entries built so far are still returned,
        /// without a "result" entry.
        /// </summary>
        public List<RPNAssignment> ParseScript(string rpnString)
        {
            string rp = rpnString ?? "";
            try
            {
                rp = rp.Replace("{", "{ ");
                rp = rp.Replace("}", " }");

                string[] temp = rp.Split(sp);
                Array.Reverse(temp);
                Stack<string> tks = new Stack<string>(temp);

                dblStack = new Stack<double>();
                strStack = new Stack<string>();
                stackStack = new Stack<string>();
                mapStack = new Stack<string>();
                assiList = new List<RPNAssignment>();
                evalrpn(tks);
                // Leftover values become a final entry named "result" carrying the top number, the
                // top string, or both. When neither stack holds anything, no entry is added.
                if (dblStack.Count > 0 || strStack.Count > 0)
                {
                    RPNAssignment ra = new RPNAssignment("result", 0);
                    if (dblStack.Count > 0)
                    {
                        ra.value = dblStack.Pop();
                    }
                    if (strStack.Count > 0)
                    {
                        ra.strValue = strStack.Pop();
                    }
                    assiList.Add(ra);
                }
            }
            catch (Exception e)
            {
                if (!errStrs.Contains(rpnString))
                {
                    errStrs.Add(rpnString);
                    if (logOutput)
                    {
                        // Unlike Parse, the log line here also carries the stack trace.
                        Definitions.Instance.logIt("RPN parse error " + e.Message + " <" + rpnString + "> " + e.StackTrace);
                    }
                }
            }
            return assiList;
        }

        /// <summary>
        /// Splits the text on '%' and builds a ConditionalFormatting tree from the segments, then
        /// returns the root node's innerRpn. A null input is treated as an empty text.
        /// </summary>
        public string ParseString(string rpnString)
        {
            // "a%{if}%b" splits into "a", "{if}" and "b". A segment counts as a marker only when
            // it equals "{if}", "{else}" or "{end}" exactly, and a text without '%' stays one
            // segment.
            string[] temp = (rpnString ?? "").Split(new char[] { '%' });
            ConditionalFormatting result = new ConditionalFormatting();
            condStrStack = new List<ConditionalFormatting>();
            condStrStack.Add(result);
            ParseGaugeText(temp, 0, result);
            // The walk writes the first segment into the root only when that segment is plain
            // text; when it is a marker, the root's innerRpn can remain null.
            return result.innerRpn;
        }


        /// <summary>
        /// Handles one segment per call and recurses on the next index, so recursion depth grows
        /// with the number of segments. Nodes made for "{if}", "{end}" and plain segments are
        /// appended to condStrStack, while branch nodes hang off their parent.
        /// </summary>
        private void ParseGaugeText(string[] rpnArr, int index, ConditionalFormatting result)
        {
            // Past the last segment the walk ends.
            if (index >= rpnArr.Length)
            {
                return;
            }
            if (rpnArr[index].Equals("{if}"))
            {
                // An "{if}" opens a node whose innerRpn is the segment just before the marker. The
                // segments after it are built into the node's isTrue branch, which links back
                // through parent.
                ConditionalFormatting f = new ConditionalFormatting();
                condStrStack.Add(f);
                if (index > 0)
                {
                    f.innerRpn = rpnArr[index - 1];
                }
                f.isTrue = new ConditionalFormatting();
                f.isTrue.parent = f;
                ParseGaugeText(rpnArr, index + 1, f.isTrue);
            }
            else if (rpnArr[index].Equals("{else}"))
            {
                // Inside a branch, "{else}" stores the segment before it on the parent and
                // continues the walk in a new isFalse branch of that parent.
                if (result.parent != null)
                {
                    if (index > 0)
                    {
                        result.parent.innerRpn = rpnArr[index - 1];
                    }
                    result.parent.isFalse = new ConditionalFormatting();
                    ParseGaugeText(rpnArr, index + 1, result.parent.isFalse);
                }
                else
                {
                    // With no parent, the false branch is attached to the current node itself and
                    // links back to it.
                    result.isFalse = new ConditionalFormatting();
                    result.isFalse.parent = result;
                    ParseGaugeText(rpnArr, index + 1, result.isFalse);
                }
            }
            else if (rpnArr[index].Equals("{end}"))
            {
                // "{end}" stores the preceding segment on the parent when there is one, else on
                // the current node. The walk then continues on a fresh unlinked node.
                if (result.parent != null)
                {
                    if (index > 0)
                    {
                        result.parent.innerRpn = rpnArr[index - 1];
                    }
                }
                else
                {
                    if (index > 0)
                    {
                        result.innerRpn = rpnArr[index - 1];
                    }
                }
                ConditionalFormatting f = new ConditionalFormatting();
                condStrStack.Add(f);
                ParseGaugeText(rpnArr, index + 1, f);
            }
            else
            {
                // A plain segment is stored on the current node, and the walk moves on to a fresh
                // node, so each later segment is kept on its own node.
                result.innerRpn = rpnArr[index];
                ConditionalFormatting f = new ConditionalFormatting();
                condStrStack.Add(f);
                ParseGaugeText(rpnArr, index + 1, f);
            }
        }

        /// <summary>
        /// Executes tokens from the shared token stack until it is empty, a "}" closes the current
        /// block, or "quit" runs. Blocks such as "if{" and "els{" call this method recursively on
        /// the same token stack. A nested call consumes its block's tokens, and the caller resumes
        /// after the matching "}".
        /// </summary>
        private void evalrpn(Stack<string> tks)
        {
            while (tks.Count > 0)
            {
                string tk = tks.Pop();
                // Ends the current block. At top level a stray "}" stops the whole script and
                // leaves the remaining tokens unread.
                if (tk == "}")
                {
                    return;
                }
                int tkLen = tk.Length;
                // Empty tokens come from repeated blanks and from the brace spacing done before
                // evaluation.
                if (tkLen == 0)
                {
                    continue;
                }
                // Tokens such as "(SPEAK:..." or "(NUMARR:..." go to ProcessCommand, while a colon
                // at index 2 or 3, as in "(>X:..." or "(X:...", bypasses it. When ProcessCommand
                // returns false, this token continues through normal dispatch, but any tokens
                // joined to it to balance parentheses are already consumed.
                if (tkLen > 3 && tk[0] == '(' && tk[2] != ':' && tk[3] != ':')
                {
                    // inner RPN
                    if (ProcessCommand(tk, tks))
                    {
                        continue;
                    }
                }
                // Commas are read as decimal points before parsing, so "1,5" pushes 1.5 and
                // "1,000" pushes 1. The float style accepts signs and exponents such as "-2e3". A
                // lone "-" fails to parse and falls through to subtraction.
                if (double.TryParse(tk.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double tmp))
                {
                    dblStack.Push(tmp);
                }
                else
                {
                    bool tkFound = false;

                    // Operators are matched by exact text within the group of their length.
                    // Anything left unmatched goes to the prefix checks after the switch.
                    switch (tkLen)
                    {
                        case 1:
                            if (tk == "+")
                            {
                                AddStack();
                                tkFound = true;
                            }
                            else if (tk == "-")
                            {
                                SubStack();
                                tkFound = true;
                            }
                            else if (tk == "/")
                            {
                                DivStack();
                                tkFound = true;
                            }
                            else if (tk == "*")
                            {
                                MultStack();
                                tkFound = true;
                            }
                            else if (tk == "%")
                            {
                                // A single "%" is modulo; longer tokens starting with "%" are
                                // display templates handled after the switch.
                                ModuloStack();
                                tkFound = true;
                            }
                            else if (tk == ">")
                            {
                                GreaterStack();
                                tkFound = true;
                            }
                            else if (tk == "<")
                            {
                                LesserStack();
                                tkFound = true;
                            }
                            else if (tk == "?")
                            {
                                // Expects the first value, the second value and then the condition
                                // on top.
                                ChooseStack();
                                tkFound = true;
                            }
                            else if (tk == "&")
                            {
                                BitAndStack();
                                tkFound = true;
                            }
                            else if (tk == "|")
                            {
                                BitOrStack();
                                tkFound = true;
                            }
                            else if (tk == "^")
                            {
                                BitXOrStack();
                                tkFound = true;
                            }
                            else if (tk == "~")
                            {
                                BitNotStack();
                                tkFound = true;
                            }
                            else if (tk == "!")
                            {
                                NotStack();
                                tkFound = true;
                            }
                            else if (tk == "c")
                            {
                                // "c" clears only the number stack; "cs" clears the string stack.
                                ClearStack();
                                tkFound = true;
                            }
                            else if (tk == "d")
                            {
                                DuplicateStack();
                                tkFound = true;
                            }
                            else if (tk == "p")
                            {
                                PopAndDiscard();
                                tkFound = true;
                            }
                            else if (tk == "r")
                            {
                                ReverseStack();
                                tkFound = true;
                            }
                            break;
                        case 2:
                            if (tk == "++")
                            {
                                IncStack();
                                tkFound = true;
                            }
                            else if (tk == "--")
                            {
                                DecStack();
                                tkFound = true;
                            }
                            else if (tk == "==")
                            {
                                EqualStack();
                                tkFound = true;
                            }
                            else if (tk == "!=")
                            {
                                NotEqualStack();
                                tkFound = true;
                            }
                            else if (tk == ">=")
                            {
                                GTEqualStack();
                                tkFound = true;
                            }
                            else if (tk == "<=")
                            {
                                LTEqualStack();
                                tkFound = true;
                            }
                            else if (tk == ">>")
                            {
                                ShiftRightStack();
                                tkFound = true;
                            }
                            else if (tk == "<<")
                            {
                                ShiftLeftStack();
                                tkFound = true;
                            }
                            else if (tk == "&s")
                            {
                                StringBitAndStack();
                                tkFound = true;
                            }
                            else if (tk == "|s")
                            {
                                StringBitOrStack();
                                tkFound = true;
                            }
                            else if (tk == "^s")
                            {
                                StringBitXOrStack();
                                tkFound = true;
                            }
                            else if (tk == "~s")
                            {
                                StringBitNotStack();
                                tkFound = true;
                            }
                            else if (tk == ">s")
                            {
                                StringShiftRightStack();
                                tkFound = true;
                            }
                            else if (tk == "<s")
                            {
                                StringShiftLeftStack();
                                tkFound = true;
                            }
                            else if (tk == "&&")
                            {
                                AndStack();
                                tkFound = true;
                            }
                            else if (tk == "or" || tk == "||")
                            {
                                // "or" and "||" are synonyms. "and" in the three-letter group does
                                // the same as "&&".
                                OrStack();
                                tkFound = true;
                            }
                            else if (tk == "lg")
                            {
                                // "lg" calls LnStack, which computes the base-10 logarithm; "ln"
                                // calls LogNatStack for the natural logarithm.
                                LnStack();
                                tkFound = true;
                            }
                            else if (tk == "ln")
                            {
                                LogNatStack();
                                tkFound = true;
                            }
                            else if (tk == "tg")
                            {
                                TangentStack();
                                tkFound = true;
                            }
                            else if (tk == "lc")
                            {
                                LowerCaseStringStack();
                                tkFound = true;
                            }
                            else if (tk == "uc")
                            {
                                UpperCaseStringStack();
                                tkFound = true;
                            }
                            else if (tk == "pi")
                            {
                                dblStack.Push(Math.PI);
                                tkFound = true;
                            }
                            else if (tk == "cs")
                            {
                                ClearStringStack();
                                tkFound = true;
                            }
                            else if (tk == "ds")
                            {
                                DuplicateStringStack();
                                tkFound = true;
                            }
                            else if (tk == "ps")
                            {
                                PopAndDiscardString();
                                tkFound = true;
                            }
                            else if (tk == "rs")
                            {
                                ReverseStringStack();
                                tkFound = true;
                            }
                            break;
                        case 3:
                            if (tk == "if{")
                            {
                                tkFound = true;
                                // Any nonzero condition runs the block, including negatives and
                                // NaN, because NaN != 0 is true.
                                if (dblStack.Pop() != 0)
                                {
                                    // The recursive call runs the block and returns at its closing
                                    // "}". An "els{" that follows is then skipped by the
                                    // four-letter case.
                                    evalrpn(tks);
                                }
                                else
                                {
                                    // The first pop discards the token right after "if{". When the
                                    // script has a blank there, the brace spacing makes that token
                                    // empty. Counting then starts at depth 1.
                                    string inner = tks.Pop();
                                    int levels = 1;
                                    while (tks.Count > 0)
                                    {
                                        inner = tks.Pop();
                                        // "if{" and "els{" each open a level that a "}" closes, so
                                        // nested blocks inside the skipped branch are passed over
                                        // whole.
                                        if (inner.Equals("if{") || inner.Equals("els{"))
                                        {
                                            levels++;
                                        }
                                        if (inner.Equals("}"))
                                        {
                                            levels--;
                                            if (levels == 0)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    // Only the token directly after the skipped block is checked.
                                    // An "els{" there is run, and any other token is pushed back
                                    // so the main loop reads it next.
                                    if (tks.Count > 0)
                                    {
                                        inner = tks.Pop();
                                        if (inner.Equals("els{"))
                                        {
                                            evalrpn(tks);
                                        }
                                        else
                                        {
                                            tks.Push(inner);
                                        }
                                    }
                                }
                            }
                            else if (tk == "pop")
                            {
                                // "pop" and the other array operations act on the array most
                                // recently selected by "(NUMARR:...)" or "(STRARR:...)", consuming
                                // that selection.
                                PopInternalStack();
                                tkFound = true;
                            }
                            else if (tk == "sum")
                            {
                                SumInternalStack();
                                tkFound = true;
                            }
                            else if (tk == "avg")
                            {
                                AvgInternalStack();
                                tkFound = true;
                            }
                            else if (tk == "get")
                            {
                                GetInternalStack();
                                tkFound = true;
                            }
                            else if (tk == "set")
                            {
                                SetInternalStack();
                                tkFound = true;
                            }
                            else if (tk == "cnt")
                            {
                                InternalStackContainsValue();
                                tkFound = true;
                            }
                            else if (tk == "mod")
                            {
                                // "mod" is the same operation as "%", including its one-value
                                // case.
                                ModuloStack();
                                tkFound = true;
                            }
                            else if (tk == "and")
                            {
                                AndStack();
                                tkFound = true;
                            }
                            else if (tk == "not")
                            {
                                NotStack();
                                tkFound = true;
                            }
                            else if (tk == "int" || tk == "flr")
                            {
                                // "int" and "flr" both round toward negative infinity, so -1.5
                                // gives -2 rather than -1.
                                FloorStack();
                                tkFound = true;
                            }
                            else if (tk == "rng")
                            {
                                RangeStack();
                                tkFound = true;
                            }
                            else if (tk == "cos")
                            {
                                CosStack();
                                tkFound = true;
                            }
                            else if (tk == "sin")
                            {
                                SinStack();
                                tkFound = true;
                            }
                            else if (tk == "ctg")
                            {
                                CotanStack();
                                tkFound = true;
                            }
                            else if (tk == "sqr")
                            {
                                SqrStack();
                                tkFound = true;
                            }
                            else if (tk == "eps")
                            {
                                EpsStack();
                                tkFound = true;
                            }
                            else if (tk == "log")
                            {
                                LogStack();
                                tkFound = true;
                            }
                            else if (tk == "exp")
                            {
                                ExpStack();
                                tkFound = true;
                            }
                            else if (tk == "atg")
                            {
                                ArcTangentStack();
                                tkFound = true;
                            }
                            else if (tk == "pow")
                            {
                                PowStack();
                                tkFound = true;
                            }
                            else if (tk == "rnd")
                            {
                                RandomStack();
                                tkFound = true;
                            }
                            else if (tk == "div")
                            {
                                IntDivStack();
                                tkFound = true;
                            }
                            else if (tk == "max")
                            {
                                MaxStack();
                                tkFound = true;
                            }
                            else if (tk == "min")
                            {
                                MinStack();
                                tkFound = true;
                            }
                            else if (tk == "cap")
                            {
                                // "cap" and "uc" both upper-case the whole string.
                                UpperCaseStringStack();
                                tkFound = true;
                            }
                            else if (tk == "chr")
                            {
                                ITOAStringStack();
                                tkFound = true;
                            }
                            else if (tk == "ord")
                            {
                                ATOIStringStack();
                                tkFound = true;
                            }
                            else if (tk == "seq")
                            {
                                SequenceStack();
                                tkFound = true;
                            }
                            else if (tk == "/+/" || tk == "abs")
                            {
                                // "/+/" and "abs" are synonyms, as are "/-/" and "neg".
                                PositiveStack();
                                tkFound = true;
                            }
                            else if (tk == "/-/" || tk == "neg")
                            {
                                NegateStack();
                                tkFound = true;
                            }
                            break;
                        case 4:
                            if (tk == "els{")
                            {
                                // Reached after an "if{" whose block ran. The else block is
                                // skipped with the same level counting, again discarding the token
                                // right after "els{" first.
                                tkFound = true;
                                string inner = tks.Pop();
                                int levels = 1;
                                while (tks.Count > 0)
                                {
                                    inner = tks.Pop();
                                    if (inner.Equals("if{") || inner.Equals("els{"))
                                    {
                                        levels++;
                                    }
                                    if (inner.Equals("}"))
                                    {
                                        levels--;
                                        if (levels == 0)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (tk == "push")
                            {
                                PushInternalStack();
                                tkFound = true;
                            }
                            else if (tk == "peek")
                            {
                                PeekInternalStack();
                                tkFound = true;
                            }
                            else if (tk == "rset")
                            {
                                ResetInternalStack();
                                tkFound = true;
                            }
                            else if (tk == "next")
                            {
                                NextInternalStack();
                                tkFound = true;
                            }
                            else if (tk == "revs")
                            {
                                ReverseInternalStack();
                                tkFound = true;
                            }
                            else if (tk == "sora")
                            {
                                SortAscInternalStack();
                                tkFound = true;
                            }
                            else if (tk == "sord")
                            {
                                SortDescInternalStack();
                                tkFound = true;
                            }
                            else if (tk == "mget")
                            {
                                GetFromHashMap();
                                tkFound = true;
                            }
                            else if (tk == "mset")
                            {
                                SetToHashMap();
                                tkFound = true;
                            }
                            else if (tk == "mrem")
                            {
                                RemoveFromHashMap();
                                tkFound = true;
                            }
                            else if (tk == "mclr")
                            {
                                ClearHashMap();
                                tkFound = true;
                            }
                            else if (tk == "acos")
                            {
                                AcosStack();
                                tkFound = true;
                            }
                            else if (tk == "asin")
                            {
                                AsinStack();
                                tkFound = true;
                            }
                            else if (tk == "sqrt")
                            {
                                SqrtStack();
                                tkFound = true;
                            }
                            else if (tk == "atg2")
                            {
                                Atan2Stack();
                                tkFound = true;
                            }
                            else if (tk == "ceil")
                            {
                                CeilStack();
                                tkFound = true;
                            }
                            else if (tk == "near")
                            {
                                NearStack();
                                tkFound = true;
                            }
                            else if (tk == "dnor" || tk == "d360" || tk == "rdeg")
                            {
                                // Three spellings of the same degree normalisation.
                                DNorStack();
                                tkFound = true;
                            }
                            else if (tk == "scat")
                            {
                                ConcatenateStringStack();
                                tkFound = true;
                            }
                            else if (tk == "scmp")
                            {
                                CompareStringStack();
                                tkFound = true;
                            }
                            else if (tk == "scmi")
                            {
                                CompareIgnoreCaseStringStack();
                                tkFound = true;
                            }
                            else if (tk == "schr")
                            {
                                IndexOfCharStringStack();
                                tkFound = true;
                            }
                            else if (tk == "sstr")
                            {
                                IndexOfStringStack();
                                tkFound = true;
                            }
                            else if (tk == "ssub")
                            {
                                StrSubStringStack();
                                tkFound = true;
                            }
                            else if (tk == "scon")
                            {
                                ContainsStringStack();
                                tkFound = true;
                            }
                            else if (tk == "rddg")
                            {
                                RddgStack();
                                tkFound = true;
                            }
                            else if (tk == "dgrd")
                            {
                                DgrdStack();
                                tkFound = true;
                            }
                            else if (tk == "rnor")
                            {
                                RnorStack();
                                tkFound = true;
                            }
                            else if (tk == "symb")
                            {
                                CharAtStringStack();
                                tkFound = true;
                            }
                            else if (tk == "srep")
                            {
                                ReplaceStringStack();
                                tkFound = true;
                            }
                            else if (tk == "slen")
                            {
                                StringLength();
                                tkFound = true;
                            }
                            else if (tk == "stod")
                            {
                                StringToDoubleStack();
                                tkFound = true;
                            }
                            else if (tk == "shex")
                            {
                                StringToAsciiHex();
                                tkFound = true;
                            }
                            else if (tk == "nhex")
                            {
                                NumberToHex();
                                tkFound = true;
                            }
                            else if (tk == "iseq")
                            {
                                IndexedSequenceStack();
                                tkFound = true;
                            }
                            else if (tk == "lvar")
                            {
                                GetLVarValue();
                                tkFound = true;
                            }
                            else if (tk == "time")
                            {
                                TimeStamp();
                                tkFound = true;
                            }
                            else if (tk == "quit")
                            {
                                // Draining the token stack ends this level, and every enclosing
                                // evalrpn then finds no tokens and returns as well. Inside
                                // "iterate{" each pass has its own token stack, so only the
                                // current pass ends and later passes still run.
                                while (tks.Count > 0)
                                {
                                    tks.Pop();
                                }
                                return;
                            }
                            else if (tk == "case")
                            {
                                CaseStack();
                                tkFound = true;
                            }
                            break;
                        case 5:
                            if (tk == "clear")
                            {
                                ClearInternalStack();
                                tkFound = true;
                            }
                            else if (tk == "count")
                            {
                                CountInternalStack();
                                tkFound = true;
                            }
                            else if (tk == "bytof")
                            {
                                BitToFloat();
                                tkFound = true;
                            }
                            else if (tk == "bytoi")
                            {
                                BitToInt();
                                tkFound = true;
                            }
                            else if (tk == "ar429")
                            {
                                Arinc429ToDouble();
                                tkFound = true;
                            }
                            else if (tk == "ddiff")
                            {
                                HeadingDiffStack();
                                tkFound = true;
                            }
                            else if (tk == "llbrg")
                            {
                                LatLonBearing();
                                tkFound = true;
                            }
                            else if (tk == "tocsv")
                            {
                                InternalStackToCsv();
                                tkFound = true;
                            }
                            break;
                        case 6:
                            if (tk == "substr")
                            {
                                SubStringStack();
                                tkFound = true;
                            }
                            else if (tk == "ssplit")
                            {
                                SplitStack();
                                tkFound = true;
                            }
                            else if (tk == "asplit")
                            {
                                SplitStackToArray();
                                tkFound = true;
                            }
                            else if (tk == "unixts")
                            {
                                UnixTimestamp();
                                tkFound = true;
                            }
                            else if (tk == "lldist")
                            {
                                LatLonDistance();
                                tkFound = true;
                            }
                            else if (tk == "nonlin")
                            {
                                NonlinearityStack();
                                tkFound = true;
                            }
                            else if (tk == "mousex")
                            {
                                MouseXStack();
                                tkFound = true;
                            }
                            else if (tk == "mousey")
                            {
                                MouseYStack();
                                tkFound = true;
                            }
                            else if (tk == "setbit")
                            {
                                SetBitInNumber();
                                tkFound = true;
                            }
                            else if (tk == "clrbit")
                            {
                                ClearBitInNumber();
                                tkFound = true;
                            }
                            else if (tk == "mexist")
                            {
                                ExistKeyInHashMap();
                                tkFound = true;
                            }
                            break;
                        case 7:
                            if (tk == "dec2b16")
                            {
                                Dec2BcdStack();
                                tkFound = true;
                            }
                            else if (tk == "hex2dec")
                            {
                                Hex2DecStack();
                                tkFound = true;
                            }
                            else if (tk == "setbits")
                            {
                                SetBitInString();
                                tkFound = true;
                            }
                            else if (tk == "clrbits")
                            {
                                ClearBitInString();
                                tkFound = true;
                            }
                            break;
                        case 8:
                            if (tk == "mousecmp")
                            {
                                MousePosCompare();
                                tkFound = true;
                            }
                            else if (tk == "filexist")
                            {
                                FileExist();
                                tkFound = true;
                            }
                            else if (tk == "direxist")
                            {
                                DirExist();
                                tkFound = true;
                            }
                            else if (tk == "unixtsms")
                            {
                                UnixTimestampMiliseconds();
                                tkFound = true;
                            }
                            break;
                        case 9:
                            if (tk == "procexist")
                            {
                                ProcessExist();
                                tkFound = true;
                            }
                            break;

                    }
                    // Fallback for tokens that no operator matched. Prefixes are tested in this
                    // order, so longer prefixes must stay ahead of shorter ones. For example,
                    // "gssp3" reaches the global string store-and-pop before "gs" could read it as
                    // a global number store.
                    if (!tkFound)
                    {
                        // A "%" token starts a display template that may span several tokens.
                        if (tk.StartsWith("%") && tkLen > 1)
                        {
                            ToStringStack(tk, tks);
                        } else if (tk.StartsWith("'"))
                        {
                            // A leading quote starts a string literal, which may span several
                            // tokens.
                            SaveStringVar(tk, tks);
                        }
                        else if (tk.StartsWith("gssp") && tkLen >= 5)
                        {
                            // "gsspN" pops into global string register N, "gssN" copies without
                            // popping, and "gslN" loads.
                            StoreAndPopGlobalStringRegister(tk);
                        }
                        else if (tk.StartsWith("gss") && tkLen >= 4)
                        {
                            StoreGlobalStringRegister(tk);
                        }
                        else if (tk.StartsWith("gsl") && tkLen >= 4)
                        {
                            LoadGlobalStringRegister(tk);
                        }
                        else if (tk.StartsWith("gsp") && tkLen >= 4)
                        {
                            // "gspN" pops into global number register N, "gsN" copies without
                            // popping, and "glN" loads.
                            StoreAndPopGlobalRegister(tk);
                        }
                        else if (tk.StartsWith("gs") && tkLen >= 3)
                        {
                            StoreGlobalRegister(tk);
                        }
                        else if (tk.StartsWith("gl") && tkLen >= 3)
                        {
                            LoadGlobalRegister(tk);
                        }
                        else if (tk.StartsWith("g") && tkLen >= 2)
                        {
                            // Any other token starting with "g", such as "gend", jumps forward to
                            // the label ":end". A label name starting with "s" or "l" is read as a
                            // global register command instead.
                            GotoLabel(tk, tks);
                        }
                        else if (tk.StartsWith(":") && tkLen >= 2)
                        {
                            // Label markers are targets for GotoLabel; reaching one in normal flow
                            // has no effect.
                            LabelPosition();
                        } else if (tk.StartsWith("ssp") && tkLen >= 4)
                        {
                            // Local string registers: "sspN" pops, "ssN" copies, "slN" loads.
                            StoreAndPopStringRegister(tk);
                        }
                        else if (tk.StartsWith("ss") && tkLen >= 3)
                        {
                            StoreStringRegister(tk);
                        }
                        else if (tk.StartsWith("sl") && tkLen >= 3)
                        {
                            LoadStringRegister(tk);
                        }
                        else if (tk.StartsWith("sp") && tkLen >= 3)
                        {
                            StoreAndPopRegister(tk);
                        }
                        else if (tk.StartsWith("s") && tkLen >= 2)
                        {
                            // An unmatched token starting with "s" or "l" is taken as a register
                            // command. A misspelt operator such as "sqt" therefore throws in
                            // int.Parse and aborts the whole script, instead of landing in
                            // errorOps.
                            StoreRegister(tk);
                        }
                        else if (tk.StartsWith("l") && tkLen >= 2)
                        {
                            LoadRegister(tk);
                        }
                        else if (tk.StartsWith("(>"))
                        {
                            // Tokens starting "(>" turn the top value into an assignment; the
                            // value kind is chosen from the token text.
                            VarAssign(tk);
                        }
                        else if (tk.StartsWith("0x"))
                        {
                            // "0x1F" pushes 31; text that is not valid hex pushes 0.
                            HexStack(tk);
                        }
                        else if (tk.StartsWith("O"))
                        {
                            // Any token starting with a capital "O" is read as octal, so an
                            // unknown word beginning with "O" pushes 0 rather than being recorded
                            // as unknown.
                            OctalStack(tk);
                        }
                        else if(tk == "rndsel{")
                        {
                            // "rndsel{" gathers the parenthesised entries up to the closing "}"
                            // and emits one of them, picked at random. Tokens that do not start
                            // with "(" are dropped.
                            List<string> sels = new List<string>();
                            while (tks.Count > 0)
                            {
                                string inner = tks.Pop();
                                if (inner.StartsWith("("))
                                {
                                    // An entry split by blanks is rejoined until it contains ")".
                                    int p = inner.IndexOf(")");
                                    while(p<0 && tks.Count > 0)
                                    {
                                        inner = inner + " " + tks.Pop();
                                        p = inner.IndexOf(")");
                                    }
                                    sels.Add(inner);
                                }
                                if (inner.Equals("}"))
                                {
                                    break;
                                }
                            }
                            if (sels.Count > 0)
                            {
                                string eval = sels[rand.Next(sels.Count)];
                                // Entries starting "(>" are emitted with the value 1; the others
                                // are emitted as plain commands.
                                if (eval.StartsWith("(>"))
                                {
                                    assiList.Add(new RPNAssignment(eval, 1));
                                }
                                else
                                {
                                    assiList.Add(new RPNAssignment(eval));
                                }
                            }
                        }
                        else if (tk == "iterate{")
                        {
                            // "iterate{" pops a repeat count, copies the body up to the matching
                            // "}next" and runs it that many times. Nested loops raise the level so
                            // their own "}next" is kept.
                            int levels = 1;
                            if (dblStack.Count>0) {
                                // The loop runs while i < count, so 2.5 gives three passes and
                                // zero or a negative count gives none.
                                double iterations = dblStack.Pop();
                                List<string> calcs = new List<string>();
                                while (tks.Count > 0)
                                {
                                    string inner = tks.Pop();
                                    // A "}next" belonging to a nested loop is kept in the body, so
                                    // the nested "iterate{" finds its own end when the body runs.
                                    if (inner.Equals("}next"))
                                    {
                                        if (levels > 1)
                                        {
                                            calcs.Add(inner);
                                        }
                                        levels--;
                                        if (levels != 0) { 
                                            continue; 
                                        }
                                        break;
                                    }
                                    if (inner.Equals("iterate{"))
                                    {
                                        levels++;
                                    }
                                    calcs.Add(inner);
                                }
                                if (calcs.Count>0){
                                    // The body was collected in script order. Reversing it lets
                                    // the Stack constructor put the first body token on top, as
                                    // Parse does.
                                    calcs.Reverse();
                                    for (int i = 0; i < iterations; i++)
                                    {
                                        // Every pass gets a fresh copy of the body tokens but
                                        // shares the number and string stacks, so one pass can
                                        // leave values for the next.
                                        Stack<string> exe = new Stack<string>(calcs);
                                        evalrpn(exe);
                                    }
                                }
                            }
                        }
                        else if (!errorOps.Contains(tk))
                        {
                            // Each unknown token is recorded and logged once per instance until
                            // ResetErrors.
                            errorOps.Add(tk);
                            if (logOutput)
                            {
                                Definitions.Instance.logIt("unknown RPN op: " + tk);
                            }
                            // In test mode the first occurrence of an unknown token throws, and
                            // the calling parse method records the whole script in errStrs. Later
                            // occurrences are already in errorOps and pass silently.
                            if (Definitions.Instance.TestRpnCommands)
                            {
                                throw new ArgumentException();
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Gathers a display template that tokenizing split apart, renders it with
        /// EvalDisplayString and pushes the text. Tokens are appended with single blanks until a
        /// second "%" appears after the first character.
        /// </summary>
        private void ToStringStack(string tk, Stack<string> tks)
        {
            string result = tk;
            int p = result.IndexOf("%", 1);
            while (p < 0 && tks.Count > 0)
            {
                result = result + " " + tks.Pop();
                p = result.IndexOf("%", 1);
            }

            // After the closing "%", a format between "!" marks or a conditional ending in "{ end
            // }" is collected too. The end marker is searched with inner blanks because of the
            // brace spacing done earlier. The lone "}" it contains is consumed here instead of
            // ending the current block.
            p = result.IndexOf("!");
            if (p > 0)
            {
                p = result.IndexOf("!", p + 1);
                while (p < 0 && tks.Count > 0)
                {
                    result = result + " " + tks.Pop();
                    p = result.IndexOf("!", 1);
                }
            } else
            {
                p = result.IndexOf("{");
                if (p > 0)
                {
                    p = result.IndexOf("{ end }", p + 1);
                    while (p < 0 && tks.Count > 0)
                    {
                        result = result + " " + tks.Pop();
                        p = result.IndexOf("{ end }", 1);
                    }
                }
            }
            string display = EvalDisplayString(result);
            strStack.Push(display);
        }


        private void LabelPosition()
        {

        }

        /// <summary>
        /// "srep": with strings t, s and r pushed in that order, every occurrence of s in t is
        /// replaced by r. With fewer than three strings nothing happens, and an empty s makes
        /// String.Replace throw, aborting the script.
        /// </summary>
        private void ReplaceStringStack()
        {
            if (strStack.Count > 2)
            {
                string r = strStack.Pop();
                string s = strStack.Pop();
                string t = strStack.Pop();
                strStack.Push(t.Replace(s, r));
            }
        }

        /// <summary>
        /// "symb": pops the string and an index, which Convert.ToInt32 rounds. "'abc' 1 symb" gives
        /// "b", an index past the end gives "", and a negative index throws.
        /// </summary>
        private void CharAtStringStack()
        {
            if (strStack.Count > 0 && dblStack.Count > 0)
            {
                string s = strStack.Pop();
                int i = Convert.ToInt32(dblStack.Pop());
                if (i < s.Length)
                {
                    strStack.Push("" + s[i]);
                }
                else
                {
                    strStack.Push("");
                }
            }
        }

        /// <summary>
        /// "ssub": the source is on top and the marker below it, and the result is the part of the
        /// source after the first marker. "'=' 'a=b' ssub" gives "b"; a source without the marker
        /// gives "".
        /// </summary>
        private void StrSubStringStack()
        {
            if (strStack.Count > 1)
            {
                string s = strStack.Pop();
                string t = strStack.Pop();
                int i = s.IndexOf(t);
                if (i >= 0)
                {
                    strStack.Push(s.Substring(i + t.Length));
                }
                else
                {
                    strStack.Push("");
                }
            }
        }

        /// <summary>
        /// "substr": the string comes from the string stack, with start and then length on the
        /// number stack, length on top. "'abcdef' 2 3 substr" gives "cde". A length reaching past
        /// the end is cut to the rest, and a start at or past the end gives "".
        /// </summary>
        private void SubStringStack()
        {
            if (dblStack.Count > 1 && strStack.Count > 0)
            {
                string s = strStack.Pop();
                int l = s.Length;
                int n = Convert.ToInt32(dblStack.Pop());
                int start = Convert.ToInt32(dblStack.Pop());
                if (start >= l)
                {
                    strStack.Push("");
                    return;
                }
                if (start + n >= l)
                {
                    n = l - start;
                }
                strStack.Push(s.Substring(start, n));
            }
        }

        /// <summary>
        /// "ssplit": source and then separator on the string stack, and an index on the number
        /// stack. "'a,b,c' ',' 1 ssplit" pushes "b". Index -1 pushes every part in order, so the
        /// last part ends on top, and an index past the end pushes the last part.
        /// </summary>
        private void SplitStack()
        {
            if (dblStack.Count > 0 && strStack.Count > 1)
            {
                string sep = strStack.Pop();
                string source = strStack.Pop();
                int index = Convert.ToInt32(dblStack.Pop());
                string[] arr = source.Split(new string[] { sep }, StringSplitOptions.None);
                if (index == -1)
                {
                    foreach (string s in arr)
                    {
                        strStack.Push(s);
                    }
                }
                else
                {
                    if (index < arr.Length)
                    {
                        strStack.Push(arr[index]);
                    }
                    else
                    {
                        strStack.Push(arr[arr.Length - 1]);
                    }
                }
            }
        }


        /// <summary>
        /// "asplit": the array name (optionally "name:capacity"), separator and source are popped
        /// from the top down. Each part is pushed into the named string array, which is created
        /// when absent. The capacity applies only at creation, and an existing numeric array with
        /// that name makes the cast throw.
        /// </summary>
        private void SplitStackToArray()
        {
            if (strStack.Count > 2)
            {
                string[] arrName = strStack.Pop().Split(new char[] { ':' });
                string sep = strStack.Pop();
                string source = strStack.Pop();
                StringStack ss = null;
                InternalStack isr;
                if (RPNGlobal.internalStacks.TryGetValue(arrName[0], out isr))
                {
                    ss = (StringStack)isr;
                }
                else
                {
                    ss = new StringStack();
                    if (arrName.Length > 1)
                    {
                        ss.capacity = int.Parse(arrName[1]);
                    }
                    RPNGlobal.internalStacks.Add(arrName[0], ss);
                }
                foreach (string s in source.Split(new string[] { sep }, StringSplitOptions.None))
                {
                    ss.push(s);
                }
            }
        }


        /// <summary>
        /// Local time in milliseconds since DateTime's zero point: ticks of 100 ns divided by 10
        /// 000, truncated.
        /// </summary>
        private void TimeStamp()
        {
            dblStack.Push(DateTime.Now.Ticks/10000);
        }

        /// <summary>
        /// "unixts": seconds since the Unix epoch from the number stack and a format from the
        /// string stack. A one-letter format pushes that UTC component as a number, so 3661 with
        /// "h", "m" or "s" gives 1 each; other single letters push nothing. Longer formats push
        /// DateTimeOffset text formatted for the current culture.
        /// </summary>
        private void UnixTimestamp()
        {
            if (dblStack.Count > 0 && strStack.Count > 0)
            {
                string fmt = strStack.Pop();
                long stamp = Convert.ToInt64(dblStack.Pop());
                DateTimeOffset dt = DateTimeOffset.FromUnixTimeSeconds(stamp);
                if (fmt.Length == 1)
                {
                    switch (fmt[0])
                    {
                        case 'd':
                            dblStack.Push(dt.DateTime.Day);
                            break;
                        case 'M':
                            dblStack.Push(dt.DateTime.Month);
                            break;
                        case 'y':
                            dblStack.Push(dt.DateTime.Year);
                            break;
                        case 'h':
                            dblStack.Push(dt.DateTime.Hour);
                            break;
                        case 'm':
                            dblStack.Push(dt.DateTime.Minute);
                            break;
                        case 's':
                            dblStack.Push(dt.DateTime.Second);
                            break;
                    }

                } else
                {
                    strStack.Push(dt.ToString(fmt));
                }
            }
        }

        /// <summary>
        /// Same as "unixts", but the number counts milliseconds since the Unix epoch.
        /// </summary>
        private void UnixTimestampMiliseconds()
        {
            if (dblStack.Count > 0 && strStack.Count > 0)
            {
                string fmt = strStack.Pop();
                long stamp = Convert.ToInt64(dblStack.Pop());
                DateTimeOffset dt = DateTimeOffset.FromUnixTimeMilliseconds(stamp);
                if (fmt.Length == 1)
                {
                    switch (fmt[0])
                    {
                        case 'd':
                            dblStack.Push(dt.DateTime.Day);
                            break;
                        case 'M':
                            dblStack.Push(dt.DateTime.Month);
                            break;
                        case 'y':
                            dblStack.Push(dt.DateTime.Year);
                            break;
                        case 'h':
                            dblStack.Push(dt.DateTime.Hour);
                            break;
                        case 'm':
                            dblStack.Push(dt.DateTime.Minute);
                            break;
                        case 's':
                            dblStack.Push(dt.DateTime.Second);
                            break;
                    }
                }
                else
                {
                    strStack.Push(dt.ToString(fmt));
                }
            }
        }

        /// <summary>
        /// "sstr": searches the top string for the string below it and pushes the index, or -1 when
        /// it is absent. "'b' 'abc' sstr" gives 1.
        /// </summary>
        private void IndexOfStringStack()
        {
            if (strStack.Count > 1)
            {
                string s = strStack.Pop();
                string s2 = strStack.Pop();
                int i = s.IndexOf(s2);
                dblStack.Push(i);
            }
        }

        /// <summary>
        /// "scon": 1 when the top string contains the string below it, else 0.
        /// </summary>
        private void ContainsStringStack()
        {
            if (strStack.Count > 1)
            {
                string s = strStack.Pop();
                string s2 = strStack.Pop();
                if (s.Contains(s2))
                {
                    dblStack.Push(1);
                } else
                {
                    dblStack.Push(0);
                }
            }
        }

        /// <summary>
        /// "schr" performs the same search as "sstr": the string to find is below, the string
        /// searched on top.
        /// </summary>
        private void IndexOfCharStringStack()
        {
            if (strStack.Count > 1)
            {
                string s = strStack.Pop();
                string s2 = strStack.Pop();
                int i = s.IndexOf(s2);
                dblStack.Push(i);
            }
        }


        /// <summary>
        /// "scmi": 1 when the two top strings are equal ignoring case under ordinal rules, else 0.
        /// </summary>
        private void CompareIgnoreCaseStringStack()
        {
            if (strStack.Count > 1)
            {
                string s = strStack.Pop();
                string s2 = strStack.Pop();
                dblStack.Push(s2.Equals(s, StringComparison.OrdinalIgnoreCase) ? 1 : 0);
            }
        }

        /// <summary>
        /// "scmp": 1 only for exact ordinal equality of the two top strings.
        /// </summary>
        private void CompareStringStack()
        {
            if (strStack.Count > 1)
            {
                string s = strStack.Pop();
                string s2 = strStack.Pop();
                dblStack.Push(s2.Equals(s) ? 1 : 0);
            }
        }

        /// <summary>
        /// "scat": joins with the deeper string first, so "'ab' 'cd' scat" gives "abcd".
        /// </summary>
        private void ConcatenateStringStack()
        {
            if (strStack.Count > 1)
            {
                string s = strStack.Pop();
                string s2 = strStack.Pop();
                strStack.Push(s2 + s);
            }
        }

        /// <summary>
        /// "stod": parses with the invariant culture, where "," is a group separator. Unlike a
        /// number token, "1,5" therefore gives 15. Empty or unparsable text gives 0.
        /// </summary>
        private void StringToDoubleStack()
        {
            if (strStack.Count > 0)
            {
                string s = strStack.Pop();
                if (s.Length > 0)
                {
                    try
                    {
                        dblStack.Push(double.Parse(s, System.Globalization.CultureInfo.InvariantCulture));
                    }
                    catch
                    {
                        dblStack.Push(0);
                    }
                }
                else
                {
                    dblStack.Push(0);
                }
            }
        }


        /// <summary>
        /// "shex": the string's ASCII bytes as uppercase hex without separators, so "AB" gives
        /// "4142". Characters outside ASCII are encoded as '?' first, and an empty string is pushed
        /// back unchanged.
        /// </summary>
        private void StringToAsciiHex()
        {
            if (strStack.Count > 0)
            {
                string s = strStack.Pop();
                if (s.Length > 0)
                {
                    try
                    {
                        byte[] bytes = System.Text.Encoding.ASCII.GetBytes(s);
                        strStack.Push(BitConverter.ToString(bytes).Replace("-",""));
                    }
                    catch
                    {
                        strStack.Push(s);
                    }
                }
                else
                {
                    strStack.Push(s);
                }
            }
        }


        /// <summary>
        /// "nhex": writes each decimal digit of the rounded value with a leading '0', so 123 gives
        /// "010203".
        /// </summary>
        private void NumberToHex()
        {
            if (dblStack.Count > 0)
            {
                string s = Convert.ToInt32(dblStack.Pop()).ToString();
                string result = "";
                for (int i = 0; i < s.Length; i++)
                {
                    result = result + "0" + s[i];
                }
                strStack.Push(result);
            }
        }


        private void StringLength()
        {
            if (strStack.Count > 0)
            {
                string s = strStack.Pop();
                dblStack.Push(s.Length);
            }
        }


        /// <summary>
        /// "lvar": looks the name up in SimVarCache.LocalVariables and pushes its string value, or
        /// its number when the string is null. An unknown name pushes "" if it contains ", String",
        /// otherwise 0.
        /// </summary>
        private void GetLVarValue()
        {
            if (strStack.Count > 0)
            {
                string v = strStack.Pop();
                if (SimVarCache.LocalVariables.TryGetValue(v, out LVarValue l))
                {
                    if (l.strVal != null)
                    {
                        strStack.Push(l.strVal);
                    } else
                    {
                        dblStack.Push(l.dVal);
                    }
                } else
                {
                    if (v.Contains(", String"))
                    {
                        strStack.Push("");
                    } else
                    {
                        dblStack.Push(0);
                    }
                }
            }
        }



        /// <summary>
        /// "ord": ASCII code of the first character, so "A" gives 65; an empty string gives 0.
        /// </summary>
        private void ATOIStringStack()
        {
            if (strStack.Count > 0)
            {
                string s = strStack.Pop();
                if (s.Length > 0)
                {
                    dblStack.Push(System.Text.Encoding.ASCII.GetBytes(s)[0]);
                }
                else
                {
                    dblStack.Push(0);
                }
            }
        }

        /// <summary>
        /// "seq": values v1..vn, then the current value, then n on top. It pushes the value after
        /// the first match of the current value, wrapping from the last to v1, or v1 when nothing
        /// matches. "1 2 3 2 3 seq" gives 3, and the stack must hold all n + 2 values or the pop
        /// throws.
        /// </summary>
        private void SequenceStack()
        {
            double length = dblStack.Pop();
            double pv = dblStack.Pop();
            var lis = new List<double>();
            for (int i = 0; i < length; i++)
            {
                // Inserting at the front restores push order, so lis[0] is v1.
                lis.Insert(0, dblStack.Pop());
            }
            for (int i = 0; i < length; i++)
            {
                if (lis[i] == pv)
                {
                    if (i == length - 1)
                    {
                        dblStack.Push(lis[0]);
                    }
                    else
                    {
                        dblStack.Push(lis[i + 1]);
                    }
                    return;
                }
            }
            dblStack.Push(lis[0]);
        }


        /// <summary>
        /// "iseq": values v1..vn, the current value, a start index and n on top. It searches from
        /// the start index, and a match pushes two numbers: the next index and the next value, or 0
        /// and v1 when wrapping. "5 7 9 7 0 3 iseq" pushes 2 then 9; with no match only v1 is
        /// pushed.
        /// </summary>
        private void IndexedSequenceStack()
        {
            double length = dblStack.Pop();
            int ix = Convert.ToInt32(dblStack.Pop());
            double pv = dblStack.Pop();
            var lis = new List<double>();
            for (int i = 0; i < length; i++)
            {
                lis.Insert(0, dblStack.Pop());
            }
            for (int i = ix; i < length; i++)
            {
                if (lis[i] == pv)
                {
                    if (i == length - 1)
                    {
                        dblStack.Push(0);
                        dblStack.Push(lis[0]);
                    }
                    else
                    {
                        dblStack.Push(i+1);
                        dblStack.Push(lis[i + 1]);
                    }
                    return;
                }
            }
            dblStack.Push(lis[0]);
        }

        /// <summary>
        /// "chr": the character for a positive code, so 65 gives "A"; zero or a negative code gives
        /// "". Codes above 65535 make Convert.ToChar throw.
        /// </summary>
        private void ITOAStringStack()
        {
            if (dblStack.Count > 0)
            {
                long i = Convert.ToInt64(dblStack.Pop());
                if (i > 0)
                {
                    strStack.Push(Convert.ToChar(i).ToString());
                }
                else
                {
                    strStack.Push("");
                }
            }
        }

        /// <summary>
        /// ToUpper and ToLower here follow the current culture.
        /// </summary>
        private void UpperCaseStringStack()
        {
            if (strStack.Count > 0)
            {
                string s = strStack.Pop();
                strStack.Push(s.ToUpper());
            }
        }

        private void LowerCaseStringStack()
        {
            if (strStack.Count > 0)
            {
                string s = strStack.Pop();
                strStack.Push(s.ToLower());
            }
        }

        /// <summary>
        /// "rnor": adds or subtracts 2π until the angle lies in [0, 2π). NaN passes through
        /// unchanged because both comparisons are false.
        /// </summary>
        private void RnorStack()
        {
            double rad = dblStack.Pop();
            while (rad < 0)
            {
                rad += twoPi;
            }
            while (rad >= twoPi)
            {
                rad -= twoPi;
            }
            dblStack.Push(rad);
        }

        /// <summary>
        /// "dgrd": degrees to radians, so 180 gives π.
        /// </summary>
        private void DgrdStack()
        {
            double degree = dblStack.Pop();
            dblStack.Push(degree * degToRadFactor);
        }

        /// <summary>
        /// "rddg": radians to degrees, so π gives 180.
        /// </summary>
        private void RddgStack()
        {
            double radians = dblStack.Pop();
            dblStack.Push(radians * radToDegFactor);
        }

        /// <summary>
        /// "ddiff": the top value is passed first to GeoCalc.GetAngleBetween and the value below it
        /// second.
        /// </summary>
        private void HeadingDiffStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(GeoCalc.GetAngleBetween(a, b));
        }

        /// <summary>
        /// "dnor": folds the value into [0, 360) by whole turns, so -30 gives 330 and 720 gives 0.
        /// </summary>
        private void DNorStack()
        {
            double degree = dblStack.Pop();
            while (degree < 0)
            {
                degree += 360;
            }
            while (degree >= 360)
            {
                degree -= 360;
            }
            dblStack.Push(degree);
        }

        /// <summary>
        /// "near": Math.Round uses banker's rounding, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        private void NearStack()
        {
            double d = dblStack.Pop();
            dblStack.Push(Math.Round(d));
        }

        private void ArcTangentStack()
        {
            double a = dblStack.Pop();
            dblStack.Push(Math.Atan(a));
        }

        private void TangentStack()
        {
            double a = dblStack.Pop();
            dblStack.Push(Math.Tan(a));
        }

        private void ExpStack()
        {
            double a = dblStack.Pop();
            dblStack.Push(Math.Exp(a));
        }

        /// <summary>
        /// "atg2": y below x, so "1 0 atg2" gives π/2.
        /// </summary>
        private void Atan2Stack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(Math.Atan2(b, a));
        }

        private void SqrtStack()
        {
            double a = dblStack.Pop();
            dblStack.Push(Math.Sqrt(a));
        }

        /// <summary>
        /// "log": the value is below the base, so "8 2 log" gives 3.
        /// </summary>
        private void LogStack()
        {
            double basis = dblStack.Pop();
            double a = dblStack.Pop();
            dblStack.Push(Math.Log(a, basis));
        }

        /// <summary>
        /// "eps": for positive x, the gap to the next larger representable double, so 1 gives 2^-52
        /// and 0 gives about 4.9e-324. For negative x, raising the bit pattern moves away from zero
        /// and the result is negative.
        /// </summary>
        private void EpsStack()
        {
            double x = dblStack.Pop();
            double result = BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(x) + 1) - x;
            dblStack.Push(result);
        }

        private void AsinStack()
        {
            double a = dblStack.Pop();
            dblStack.Push(Math.Asin(a));
        }

        private void SqrStack()
        {
            double a = dblStack.Pop();
            dblStack.Push(a * a);
        }

        private void LogNatStack()
        {
            double a = dblStack.Pop();
            dblStack.Push(Math.Log(a));
        }

        private void AcosStack()
        {
            double a = dblStack.Pop();
            dblStack.Push(Math.Acos(a));
        }

        /// <summary>
        /// "ctg": at 0 the tangent is 0, so the result is positive infinity.
        /// </summary>
        private void CotanStack()
        {
            double a = dblStack.Pop();
            dblStack.Push(1.0 / Math.Tan(a));
        }

        private void CosStack()
        {
            double a = dblStack.Pop();
            dblStack.Push(Math.Cos(a));
        }

        private void SinStack()
        {
            double a = dblStack.Pop();
            dblStack.Push(Math.Sin(a));
        }

        /// <summary>
        /// "lg": base-10 logarithm, so 1000 gives 3.
        /// </summary>
        private void LnStack()
        {
            double a = dblStack.Pop();
            dblStack.Push(Math.Log10(a));
        }

        /// <summary>
        /// "rng": the value, then two bounds in either order. It pushes 1 only when the value lies
        /// strictly between them, so "5 1 10 rng" gives 1 and "10 1 10 rng" gives 0.
        /// </summary>
        private void RangeStack()
        {
            double max = dblStack.Pop();
            double min = dblStack.Pop();
            double value = dblStack.Pop();
            dblStack.Push(Convert.ToDouble((max < value && value < min) || (min < value && value < max)));
        }

        /// <summary>
        /// "&gt;&gt;": the number is below the shift count, and both are rounded to integers. C#
        /// uses only the low six bits of the count for a long, so shifting by 64 leaves the number
        /// unchanged.
        /// </summary>
        private void ShiftRightStack()
        {
            int bit = Convert.ToInt32(dblStack.Pop());
            long number = Convert.ToInt64(dblStack.Pop());
            dblStack.Push(Convert.ToDouble(number >> bit));
        }

        /// <summary>
        /// "&lt;&lt;": "1 3 &lt;&lt;" gives 8, with the same count masking as "&gt;&gt;".
        /// </summary>
        private void ShiftLeftStack()
        {
            int bit = Convert.ToInt32(dblStack.Pop());
            long number = Convert.ToInt64(dblStack.Pop());
            dblStack.Push(Convert.ToDouble(number << bit));
        }

        /// <summary>
        /// Operands are rounded to long by Convert.ToInt64, which rounds halves to even, so 2.5
        /// acts as 2.
        /// </summary>
        private void BitAndStack()
        {
            long l2 = Convert.ToInt64(dblStack.Pop());
            long l1 = Convert.ToInt64(dblStack.Pop());
            dblStack.Push(Convert.ToDouble(l1 & l2));
        }

        private void BitOrStack()
        {
            long l2 = Convert.ToInt64(dblStack.Pop());
            long l1 = Convert.ToInt64(dblStack.Pop());
            dblStack.Push(Convert.ToDouble(l1 | l2));
        }

        private void BitXOrStack()
        {
            long l2 = Convert.ToInt64(dblStack.Pop());
            long l1 = Convert.ToInt64(dblStack.Pop());
            dblStack.Push(Convert.ToDouble(l1 ^ l2));
        }

        /// <summary>
        /// "~": two's complement, so 5 gives -6.
        /// </summary>
        private void BitNotStack()
        {
            long l1 = Convert.ToInt64(dblStack.Pop());
            dblStack.Push(Convert.ToDouble(~l1));
        }

        // equal sized byte arrays
        private void StringShiftRightStack()
        {
            // ">s" and "<s": the shift count comes from the number stack and the data from the
            // string stack. The string goes through BinaryStringOperator to a byte array and back.
            int bit = Convert.ToInt32(dblStack.Pop());
            byte[] result = BinaryStringOperator.StringToByteArrayFastest(strStack.Pop());
            BinaryStringOperator.ShiftRight(ref result, bit);
            strStack.Push(BinaryStringOperator.ByteArrayToString(result));
        }

        // equal sized byte arrays
        private void StringShiftLeftStack()
        {
            int bit = Convert.ToInt32(dblStack.Pop());
            byte[] result = BinaryStringOperator.StringToByteArrayFastest(strStack.Pop());
            BinaryStringOperator.ShiftLeft(ref result, bit);
            strStack.Push(BinaryStringOperator.ByteArrayToString(result));
        }

        // equal sized byte arrays
        private void StringBitAndStack()
        {
            // "&s": the deeper string is converted into the array that receives the result, and
            // the top string is combined into it.
            string s = strStack.Pop();
            byte[] b1 = BinaryStringOperator.StringToByteArrayFastest(strStack.Pop());
            byte[] b2 = BinaryStringOperator.StringToByteArrayFastest(s);
            BinaryStringOperator.And(ref b1, b2);
            strStack.Push(BinaryStringOperator.ByteArrayToString(b1));
        }

        // equal sized byte arrays
        private void StringBitOrStack()
        {
            // "|s": same operand roles as "&s".
            string s = strStack.Pop();
            byte[] b1 = BinaryStringOperator.StringToByteArrayFastest(strStack.Pop());
            byte[] b2 = BinaryStringOperator.StringToByteArrayFastest(s);
            BinaryStringOperator.Or(ref b1, b2);
            strStack.Push(BinaryStringOperator.ByteArrayToString(b1));
        }

        // equal sized byte arrays
        private void StringBitXOrStack()
        {
            // "^s": same operand roles as "&s".
            string s = strStack.Pop();
            byte[] b1 = BinaryStringOperator.StringToByteArrayFastest(strStack.Pop());
            byte[] b2 = BinaryStringOperator.StringToByteArrayFastest(s);
            BinaryStringOperator.XOr(ref b1, b2);
            strStack.Push(BinaryStringOperator.ByteArrayToString(b1));
        }

        /// <summary>
        /// "~s": inverts the bytes of the converted string and converts the result back.
        /// </summary>
        private void StringBitNotStack()
        {
            byte[] b1 = BinaryStringOperator.StringToByteArrayFastest(strStack.Pop());
            BinaryStringOperator.Not(ref b1);
            strStack.Push(BinaryStringOperator.ByteArrayToString(b1));
        }

        /// <summary>
        /// "setbits": a string, then a byte position p and a bit number on the number stack. p
        /// counts bytes from the end of the array, so p 0 is the last byte, and a p beyond the
        /// array changes nothing. Bit numbers 8 to 31 give a zero mask after the byte cast and
        /// leave the byte unchanged.
        /// </summary>
        private void SetBitInString()
        {
            int bit = Convert.ToInt32(dblStack.Pop());
            int p = Convert.ToInt32(dblStack.Pop());
            byte[] result = BinaryStringOperator.StringToByteArrayFastest(strStack.Pop());
            byte e = (byte)(1 << bit);
            int byteindex = result.Length - p - 1;
            if (byteindex >= 0)
            {
                result[byteindex] |= e;
            }
            strStack.Push(BinaryStringOperator.ByteArrayToString(result));
        }

        /// <summary>
        /// "clrbits": same addressing as "setbits", clearing the bit instead.
        /// </summary>
        private void ClearBitInString()
        {
            int bit = Convert.ToInt32(dblStack.Pop());
            int p = Convert.ToInt32(dblStack.Pop());
            byte[] result = BinaryStringOperator.StringToByteArrayFastest(strStack.Pop());
            byte e = (byte)(1 << bit);
            int byteindex = result.Length - p - 1;
            if (byteindex >= 0)
            {
                result[byteindex] &= (byte)~e;
            }
            strStack.Push(BinaryStringOperator.ByteArrayToString(result));
        }

        /// <summary>
        /// "bytof": the value is below the byte offset. The value's eight double bytes, in
        /// BitConverter order, are read as a float starting at that offset; offsets above 4 throw.
        /// </summary>
        private void BitToFloat()
        {
            int p = Convert.ToInt32(dblStack.Pop());
            byte[] bytes = BitConverter.GetBytes(dblStack.Pop());
            dblStack.Push(BitConverter.ToSingle(bytes, p));
        }

        /// <summary>
        /// "bytoi": the same byte reading as "bytof", taken as a 32-bit integer.
        /// </summary>
        private void BitToInt()
        {
            int p = Convert.ToInt32(dblStack.Pop());
            byte[] bytes = BitConverter.GetBytes(dblStack.Pop());
            dblStack.Push(BitConverter.ToInt32(bytes, p));
        }

        /// <summary>
        /// "ar429": rounds the value to long and reads its first four bytes, in BitConverter order,
        /// as a float.
        /// </summary>
        private void Arinc429ToDouble()
        {
            long l = Convert.ToInt64(dblStack.Pop());
            byte[] bytes = BitConverter.GetBytes(l);
            dblStack.Push(BitConverter.ToSingle(bytes, 0));
        }

        private void IncStack()
        {
            double d = dblStack.Pop();
            d = d + 1;
            dblStack.Push(d);
        }

        private void DecStack()
        {
            double d = dblStack.Pop();
            d = d - 1;
            dblStack.Push(d);
        }

        /// <summary>
        /// "==": exact equality of doubles, so values that differ only by rounding error compare as
        /// 0. All comparisons push 1 or 0.
        /// </summary>
        private void EqualStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(Convert.ToDouble(b == a));
        }

        private void NotEqualStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(Convert.ToDouble(b != a));
        }

        private void GTEqualStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(Convert.ToDouble(b >= a));
        }

        private void LTEqualStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(Convert.ToDouble(b <= a));
        }

        /// <summary>
        /// "&gt;": the deeper value is the left operand in every comparison, so "5 3 &gt;" gives 1.
        /// </summary>
        private void GreaterStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(Convert.ToDouble(b > a));
        }

        private void LesserStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(Convert.ToDouble(b < a));
        }

        /// <summary>
        /// "neg": flips the sign of the top number.
        /// </summary>
        private void NegateStack()
        {
            double d = dblStack.Pop();
            d = d * -1;
            dblStack.Push(d);
        }


        /// <summary>
        /// "gNAME" pops tokens unread until ":NAME", so only forward jumps are possible. With no
        /// such label ahead, the rest of the script is discarded. Any "}" passed over is consumed
        /// too, so block ends between the jump and the label no longer close their levels.
        /// </summary>
        private void GotoLabel(string labelName, Stack<string> tks)
        {
            string search = ":" + labelName.Substring(1);
            while (tks.Count > 0)
            {
                string inner = tks.Pop();
                if (inner.Equals(search))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// "sN": copies the top number into register N without popping, so "s5" fills slot 5. An
        /// empty stack makes Peek throw.
        /// </summary>
        private void StoreRegister(string regName)
        {
            int regIndex = int.Parse(regName.Substring(1));
            registers[regIndex] = dblStack.Peek();
        }

        /// <summary>
        /// "spN": moves the top number into register N.
        /// </summary>
        private void StoreAndPopRegister(string regName)
        {
            int regIndex = int.Parse(regName.Substring(2));
            registers[regIndex] = dblStack.Pop();
        }

        private void LoadRegister(string regName)
        {
            int regIndex = int.Parse(regName.Substring(1));
            double regValue = registers[regIndex];
            dblStack.Push(regValue);
        }

        /// <summary>
        /// Global registers live in RPNGlobal, so they are shared beyond this instance.
        /// </summary>
        private void StoreGlobalRegister(string regName)
        {
            int regIndex = int.Parse(regName.Substring(2));
            RPNGlobal.globalRegisters[regIndex] = dblStack.Peek();
        }

        private void StoreAndPopGlobalRegister(string regName)
        {
            int regIndex = int.Parse(regName.Substring(3));
            RPNGlobal.globalRegisters[regIndex] = dblStack.Pop();
        }

        private void LoadGlobalRegister(string regName)
        {
            int regIndex = int.Parse(regName.Substring(2));
            double regValue = RPNGlobal.globalRegisters[regIndex];
            dblStack.Push(regValue);
        }


        /// <summary>
        /// "ssN": copies the top string into string register N without popping.
        /// </summary>
        private void StoreStringRegister(string regName)
        {
            int regIndex = int.Parse(regName.Substring(2));
            stringRegisters[regIndex] = strStack.Peek();
        }

        private void StoreAndPopStringRegister(string regName)
        {
            int regIndex = int.Parse(regName.Substring(3));
            stringRegisters[regIndex] = strStack.Pop();
        }

        private void LoadStringRegister(string regName)
        {
            int regIndex = int.Parse(regName.Substring(2));
            strStack.Push(stringRegisters[regIndex]);
        }

        private void StoreGlobalStringRegister(string regName)
        {
            int regIndex = int.Parse(regName.Substring(3));
            RPNGlobal.globalStringRegisters[regIndex] = strStack.Peek();
        }

        private void StoreAndPopGlobalStringRegister(string regName)
        {
            int regIndex = int.Parse(regName.Substring(4));
            RPNGlobal.globalStringRegisters[regIndex] = strStack.Pop();
        }

        private void LoadGlobalStringRegister(string regName)
        {
            int regIndex = int.Parse(regName.Substring(3));
            strStack.Push(RPNGlobal.globalStringRegisters[regIndex]);
        }

        /// <summary>
        /// Chooses the kind by text in the token. "assiStrvar" pops a string, or uses "" when the
        /// stack is empty. "assiMultivar" pops several numbers, and "assivar" pops one number, or
        /// uses 0. Tokens containing none of these are recorded in errorOps.
        /// </summary>
        private void VarAssign(string varName)
        {
            if (varName.Contains("assiStrvar"))
            {
                string str = "";
                if (strStack.Count > 0)
                {
                    str = strStack.Pop();
                }
                assiList.Add(new RPNAssignment(varName, str));
            }
            else if (varName.Contains("assiMultivar"))
            {
                int px = varName.IndexOf("assiMultivar");
                // The count is the single character one position after "assiMultivar", so 0 to 9
                // values can be taken.
                int anz = int.Parse(varName.Substring(px + 13, 1));
                List<double> dl = new List<double>();
                // Values are collected top first. If the stack runs out, the values already popped
                // are not restored, and the token is recorded in errorOps instead of producing an
                // assignment.
                while (dblStack.Count > 0 && anz > 0)
                {
                    dl.Add(dblStack.Pop());
                    anz--;
                }
                if (anz == 0)
                {
                    assiList.Add(new RPNAssignment(varName, dl));
                }
                else
                {
                    if (!errorOps.Contains(varName))
                    {
                        errorOps.Add(varName);
                    }
                }
            }
            else if (varName.Contains("assivar"))
            {
                double d = 0;
                if (dblStack.Count > 0)
                {
                    d = dblStack.Pop();
                }
                assiList.Add(new RPNAssignment(varName, d));
            }
            else
            {
                if (!errorOps.Contains(varName))
                {
                    errorOps.Add(varName);
                }
            }
        }

        private void PositiveStack()
        {
            double d = dblStack.Pop();
            if (d < 0)
            {
                d = d * -1;
            }
            dblStack.Push(d);
        }

        /// <summary>
        /// "+": with only one value, the missing operand is 0, so "3 +" gives 3.
        /// </summary>
        private void AddStack()
        {
            double b = dblStack.Pop();
            double a = 0;
            if (dblStack.Count>0)
            {
                a = dblStack.Pop();
            }
            dblStack.Push(a + b);
        }

        /// <summary>
        /// "-": "5 3 -" gives 2, and with one value "3 -" gives -3.
        /// </summary>
        private void SubStack()
        {
            double b = dblStack.Pop();
            double a = 0;
            if (dblStack.Count > 0)
            {
                a = dblStack.Pop();
            }
            dblStack.Push(a - b);
        }

        /// <summary>
        /// "*": needs two values; with fewer, the pop throws and the script aborts.
        /// </summary>
        private void MultStack()
        {
            double b = dblStack.Pop();
            double a = dblStack.Pop();
            dblStack.Push(a * b);
        }

        /// <summary>
        /// "/": division by zero pushes 0 instead of infinity.
        /// </summary>
        private void DivStack()
        {
            double b = dblStack.Pop();
            double a = dblStack.Pop();
            if (b != 0)
            {
                dblStack.Push(a / b);
            }
            else
            {
                dblStack.Push(0);
            }
        }

        /// <summary>
        /// "div": both operands are rounded to long, then divided with truncation toward zero. "7 2
        /// div" gives 3, "-7 2 div" gives -3 and "7.6 2 div" gives 4.
        /// </summary>
        private void IntDivStack()
        {
            long b = Convert.ToInt64(dblStack.Pop());
            long a = Convert.ToInt64(dblStack.Pop());
            if (b != 0)
            {
                dblStack.Push(Convert.ToDouble(a / b));
            }
            else
            {
                dblStack.Push(0);
            }
        }

        private void FloorStack()
        {
            double a = dblStack.Pop();
            dblStack.Push(Math.Floor(a));
        }

        private void CeilStack()
        {
            double a = dblStack.Pop();
            dblStack.Push(Math.Ceiling(a));
        }

        /// <summary>
        /// "pow": "2 10 pow" gives 1024.
        /// </summary>
        private void PowStack()
        {
            double b = dblStack.Pop();
            double a = dblStack.Pop();
            dblStack.Push(Math.Pow(a, b));
        }

        /// <summary>
        /// "rnd": an integer in [0, n) with n rounded. 0 gives 0, and a negative n throws.
        /// </summary>
        private void RandomStack()
        {
            if (dblStack.Count > 0)
            {
                int a = Convert.ToInt32(dblStack.Pop());
                dblStack.Push(rand.Next(a));
            }
        }

        /// <summary>
        /// "lldist": lat1, lon1, lat2, lon2 with lon2 on top. The GeoCalc distance in feet is
        /// divided by Definitions.NmInFeet. With fewer than four values nothing happens.
        /// </summary>
        private void LatLonDistance()
        {
            if (dblStack.Count >= 4)
            {
                double lon2 = dblStack.Pop();
                double lat2 = dblStack.Pop();
                double lon1 = dblStack.Pop();
                double lat1 = dblStack.Pop();
                dblStack.Push(GeoCalc.distanceFeet(lat1, lon1, lat2, lon2)/ Definitions.NmInFeet);
            }
        }

        /// <summary>
        /// "llbrg": same operand order as "lldist", passed to GeoCalc.degreeBearing.
        /// </summary>
        private void LatLonBearing()
        {
            if (dblStack.Count >= 4)
            {
                double lon2 = dblStack.Pop();
                double lat2 = dblStack.Pop();
                double lon1 = dblStack.Pop();
                double lat1 = dblStack.Pop();
                dblStack.Push(GeoCalc.degreeBearing(lat1, lon1, lat2, lon2));
            }
        }

        /// <summary>
        /// "%": with exactly one value on the stack, it truncates that value, so "5.7 %" gives 5.
        /// Otherwise it is the C# remainder, which takes the dividend's sign: "-7 3 %" gives -1.
        /// </summary>
        private void ModuloStack()
        {
            if (dblStack.Count == 1)
            {
                double a = dblStack.Pop();
                dblStack.Push(Math.Truncate(a));
            }
            else
            {
                double b = dblStack.Pop();
                double a = dblStack.Pop();
                dblStack.Push(a % b);
            }
        }

        /// <summary>
        /// "max": with a single value on the stack, that value is pushed back.
        /// </summary>
        private void MaxStack()
        {
            double b = dblStack.Pop();
            if (dblStack.Count > 0)
            {
                double a = dblStack.Pop();
                if (a > b)
                {
                    dblStack.Push(a);
                    return;
                }
            }
            dblStack.Push(b);
        }

        /// <summary>
        /// "min": with a single value on the stack, that value is pushed back.
        /// </summary>
        private void MinStack()
        {
            double b = dblStack.Pop();
            if (dblStack.Count > 0)
            {
                double a = dblStack.Pop();
                if (a < b)
                {
                    dblStack.Push(a);
                    return;
                }
            }
            dblStack.Push(b);
        }

        private void ClearStack()
        {
            dblStack.Clear();
        }

        private void DuplicateStack()
        {
            double d = dblStack.Peek();
            dblStack.Push(d);
        }

        private void PopAndDiscard()
        {
            dblStack.Pop();
        }

        /// <summary>
        /// "r": swaps the two top numbers.
        /// </summary>
        private void ReverseStack()
        {
            double a = dblStack.Pop();
            double b = dblStack.Pop();
            dblStack.Push(a);
            dblStack.Push(b);
        }

        private void ClearStringStack()
        {
            strStack.Clear();
        }

        private void DuplicateStringStack()
        {
            string s = strStack.Peek();
            strStack.Push(s);
        }

        private void PopAndDiscardString()
        {
            strStack.Pop();
        }

        private void ReverseStringStack()
        {
            string a = strStack.Pop();
            string b = strStack.Pop();
            strStack.Push(a);
            strStack.Push(b);
        }

        /// <summary>
        /// Convert.ToInt32 with base 16 accepts up to eight digits as two's complement, so
        /// "0xFFFFFFFF" gives -1. Longer or invalid text gives 0.
        /// </summary>
        private void HexStack(string tk)
        {
            try
            {
                int nDec = Convert.ToInt32(tk.Substring(2), 16);
                dblStack.Push(Convert.ToDouble(nDec));
            }
            catch
            {
                dblStack.Push(0);
            }
        }

        /// <summary>
        /// "O17" gives 15; invalid octal gives 0.
        /// </summary>
        private void OctalStack(string tk)
        {
            try
            {
                int nDec = Convert.ToInt32(tk.Substring(1), 8);
                dblStack.Push(Convert.ToDouble(nDec));
            }
            catch
            {
                dblStack.Push(0);
            }
        }

        /// <summary>
        /// "&amp;&amp;": 1 only when both values are positive; zero and negatives count as false.
        /// </summary>
        private void AndStack()
        {
            double f2 = dblStack.Pop();
            double f1 = dblStack.Pop();
            dblStack.Push(Convert.ToDouble(f2 > 0 && f1 > 0));
        }

        /// <summary>
        /// "||": 1 when either value is positive.
        /// </summary>
        private void OrStack()
        {
            double f2 = dblStack.Pop();
            double f1 = dblStack.Pop();
            dblStack.Push(Convert.ToDouble(f2 > 0 || f1 > 0));
        }

        /// <summary>
        /// "!": 1 for zero or negative input, 0 for positive.
        /// </summary>
        private void NotStack()
        {
            double f = dblStack.Pop();
            dblStack.Push((f > 0) ? 0 : 1);
        }


        private void MouseXStack()
        {
            dblStack.Push(VMouseHook.GetMouseXPosition());
        }

        private void MouseYStack()
        {
            dblStack.Push(VMouseHook.GetMouseYPosition());
        }

        /// <summary>
        /// "mousecmp": x, y, width and height, with height on top. It pushes 1 when the cursor
        /// position from VMouseHook lies inside the rectangle, edges included.
        /// </summary>
        private void MousePosCompare()
        {
            if (dblStack.Count >= 4)
            {
                double hi = dblStack.Pop();
                double yo = dblStack.Pop();
                double wi = dblStack.Pop();
                double xo = dblStack.Pop();
                double c1 = VMouseHook.GetMouseXPosition();
                double c2 = VMouseHook.GetMouseYPosition();
                if (c1 >= xo && c1 <= xo + wi && c2 >= yo && c2 <= yo + hi)
                {
                    dblStack.Push(1);
                }
                else
                {
                    dblStack.Push(0);
                }
            }
        }

        /// <summary>
        /// "filexist": a relative path is resolved against Definitions.Instance.documentsPath, and
        /// exceptions from the check give 0. Nothing is pushed when the string stack is empty.
        /// </summary>
        private void FileExist()
        {
            if (strStack.Count > 0)
            {
                string s = strStack.Pop();
                if (!Path.IsPathRooted(s))
                {
                    s = Path.Combine(Definitions.Instance.documentsPath, s);
                }
                try
                {
                    if (File.Exists(s))
                    {
                        dblStack.Push(1);
                    }
                    else
                    {
                        dblStack.Push(0);
                    }
                } catch
                {
                    dblStack.Push(0);
                }
            }
        }

        /// <summary>
        /// "direxist": same path handling and results as "filexist", for directories.
        /// </summary>
        private void DirExist()
        {
            if (strStack.Count > 0)
            {
                string s = strStack.Pop();
                if (!Path.IsPathRooted(s))
                {
                    s = Path.Combine(Definitions.Instance.documentsPath, s);
                }
                try
                {
                    if (Directory.Exists(s))
                    {
                        dblStack.Push(1);
                    }
                    else
                    {
                        dblStack.Push(0);
                    }
                }
                catch
                {
                    dblStack.Push(0);
                }
            }
        }

        /// <summary>
        /// "procexist": unlike the file and directory checks, it pushes 0 when the string stack is
        /// empty.
        /// </summary>
        private void ProcessExist()
        {
            if (strStack.Count > 0)
            {
                string proc = strStack.Pop();
                if (Definitions.isProcessRunning(proc))
                {
                    dblStack.Push(1);
                }
                else
                {
                    dblStack.Push(0);
                }
            } else
            {
                dblStack.Push(0);
            }
        }


        /// <summary>
        /// "case": values, then their count, then an index on top. Values are popped top first, so
        /// index 0 selects the value pushed last: "10 20 30 3 0 case" gives 30. The selected value
        /// is rounded to an integer, and an index out of range gives 0.
        /// </summary>
        private void CaseStack()
        {
            double value1 = dblStack.Pop();
            int argPairs = Convert.ToInt32(dblStack.Pop());
            if (argPairs > 0)
            {
                double[] oprhs = new double[argPairs];
                int ix;
                for (int i = 0; i < argPairs; i++)
                {
                    if (dblStack.Count == 0)
                    {
                        break;
                    }
                    oprhs[i] = Convert.ToInt32(dblStack.Pop());
                }
                // The index is truncated toward zero, so 1.9 selects index 1.
                ix = Convert.ToInt32(Math.Truncate(value1));
                if (ix >= 0 && ix < argPairs)
                {
                    dblStack.Push(oprhs[ix]);
                }
                else
                {
                    dblStack.Push(0);
                }
            }
            else
            {
                dblStack.Push(0);
            }
        }

        /// <summary>
        /// "nonlin": thresholds pushed in ascending order, their count, then the value on top. It
        /// pushes the index of the first threshold the value does not exceed, or the count when it
        /// exceeds all of them: "10 20 30 3 25 nonlin" gives 2.
        /// </summary>
        private void NonlinearityStack()
        {
            double value1 = dblStack.Pop();
            int argPairs = Convert.ToInt32(dblStack.Pop());
            if (argPairs > 0)
            {
                double[] vals = new double[argPairs];
                for (int i = 0; i < argPairs; i++)
                {
                    if (dblStack.Count == 0)
                    {
                        break;
                    }
                    vals[i] = dblStack.Pop();
                }
                Array.Reverse(vals);
                for (int i = 0; i < argPairs; i++)
                {
                    if (value1 <= vals[i])
                    {
                        dblStack.Push(i);
                        break;
                    }
                    if (i == argPairs - 1)
                    {
                        dblStack.Push(argPairs);
                        break;
                    }
                }
            }
            else
            {
                dblStack.Push(0);
            }
        }


        /// <summary>
        /// "?": "7 9 1 ?" gives 7 and "7 9 0 ?" gives 9. Any other condition gives 0, as do fewer
        /// than three values, which are left in place.
        /// </summary>
        private void ChooseStack()
        {
            if (dblStack.Count >= 3)
            {
                double condition = dblStack.Pop();
                double secondValue = dblStack.Pop();
                double firstValue = dblStack.Pop();
                if (condition == 1)
                {
                    dblStack.Push(firstValue);
                }
                else
                {
                    if (condition == 0)
                    {
                        dblStack.Push(secondValue);
                    }
                    else
                    {
                        dblStack.Push(0);
                    }
                }
            }
            else
            {
                dblStack.Push(0);
            }
        }

        /// <summary>
        /// "dec2b16": re-reads the decimal digits as hex digits, so 42 becomes 0x42, which is 66.
        /// Negative input makes Convert.ToUInt32 throw.
        /// </summary>
        private void Dec2BcdStack()
        {
            uint num = Convert.ToUInt32(dblStack.Pop());
            dblStack.Push(HornerScheme(num, 10, 16));
        }


        /// <summary>
        /// "setbit": the value, a byte index p and the bit number on top. The value is rounded to
        /// long and split in BitConverter's byte order, so on little-endian hosts "0 1 0 setbit"
        /// sets the lowest bit of the second byte and gives 256. A p of 8 or more, or bit numbers 8
        /// to 31, change nothing.
        /// </summary>
        private void SetBitInNumber()
        {
            int bit = Convert.ToInt32(dblStack.Pop());
            int p = Convert.ToInt32(dblStack.Pop());
            byte[] bytes = BitConverter.GetBytes(Convert.ToInt64(dblStack.Pop()));
            byte e = (byte)(1 << bit);
            if (p < bytes.Length)
            {
                bytes[p] |= e;
            }
            dblStack.Push(BitConverter.ToInt64(bytes, 0));
        }

        /// <summary>
        /// "clrbit": same addressing as "setbit", clearing the bit instead.
        /// </summary>
        private void ClearBitInNumber()
        {
            int bit = Convert.ToInt32(dblStack.Pop());
            int p = Convert.ToInt32(dblStack.Pop());
            byte[] bytes = BitConverter.GetBytes(Convert.ToInt64(dblStack.Pop()));
            byte e = (byte)(1 << bit);
            if (p < bytes.Length)
            {
                bytes[p] &= (byte)~e;
            }
            dblStack.Push(BitConverter.ToInt64(bytes, 0));
        }


        /// <summary>
        /// "hex2dec": drops the first two characters, as in "0x", and reads the rest as hex, so
        /// "0x1F" gives 31. Text of two characters or fewer, or invalid hex, gives 0.
        /// </summary>
        private void Hex2DecStack()
        {
            if (strStack.Count > 0)
            {
                try
                {
                    string hex = strStack.Pop();
                    if (hex.Length > 2)
                    {
                        int nDec = Convert.ToInt32(hex.Substring(2), 16);
                        dblStack.Push(Convert.ToDouble(nDec));
                    }
                    else
                    {
                        dblStack.Push(0);
                    }
                }
                catch
                {
                    dblStack.Push(0);
                }
            }
        }


        /// <summary>
        /// Recursive digit re-encoding: each base-Divider digit of Num becomes a base-Factor digit.
        /// For 42 the remainder is 2 and the quotient 4, and the call for 4 returns 4, so the
        /// result is 4*16+2 = 66. Zero returns 0.
        /// </summary>
        private uint HornerScheme(uint Num, uint Divider, uint Factor)
        {
            uint rest = 0;
            uint pos = 0;
            uint result = 0;
            rest = Num % Divider;
            pos = Num / Divider;
            if ((pos != 0) || (rest != 0))
            {
                result += HornerScheme(pos, Divider, Factor) * Factor + rest;
            }
            return result;
        }


        /// <summary>
        /// Collects tokens, rejoined with single blanks, until a closing quote appears. It then
        /// removes every quote and turns "&amp;apos;" into a literal quote, so "'hello world'"
        /// pushes "hello world". Tabs between words come back as blanks, and braces inside the
        /// literal keep the blanks added around them before tokenizing.
        /// </summary>
        private void SaveStringVar(string tk, Stack<string> tks)
        {
            string s = tk.Substring(1);
            int p = s.IndexOf("'");
            while (p < 0 && tks.Count > 0)
            {
                s = s + " " + tks.Pop();
                p = s.IndexOf("'");
            }
            s = s.Replace("'", "").Replace("&apos;", "'");
            strStack.Push(s);
        }


        /// <summary>
        /// "avg": a numeric array pushes its average; a string array pushes "" onto the string
        /// stack instead.
        /// </summary>
        private void AvgInternalStack()
        {
            InternalStack st = GetCurrentStack();
            if (st != null)
            {
                if (st is NumericalStack)
                {
                    dblStack.Push(((NumericalStack)st).avg());
                }
                else
                {
                    strStack.Push("");
                }
            }
        }

        /// <summary>
        /// "sum": a numeric array pushes a number and a string array a string, each from the
        /// array's own sum method.
        /// </summary>
        private void SumInternalStack()
        {
            InternalStack st = GetCurrentStack();
            if (st != null)
            {
                if (st is NumericalStack)
                {
                    dblStack.Push(((NumericalStack)st).sum());
                }
                else
                {
                    strStack.Push(((StringStack)st).sum());
                }
            }
        }

        /// <summary>
        /// "tocsv": the separator is popped first, and the array selection is consumed only when a
        /// separator was available.
        /// </summary>
        private void InternalStackToCsv()
        {
            if (strStack.Count > 0)
            {
                string sep = strStack.Pop();
                InternalStack st = GetCurrentStack();
                if (st != null)
                {
                    if (st is NumericalStack)
                    {
                        strStack.Push(((NumericalStack)st).toCsv(sep));
                    }
                    else
                    {
                        strStack.Push(((StringStack)st).toCsv(sep));
                    }
                }
            }
        }


        private void ClearInternalStack()
        {
            InternalStack st = GetCurrentStack();
            if (st != null)
            {
                st.clear();
            }
        }


        /// <summary>
        /// "cnt": the searched value comes from the number stack for numeric arrays and from the
        /// string stack for string arrays. The findValue result is pushed as a number either way.
        /// </summary>
        private void InternalStackContainsValue()
        {
            InternalStack st = GetCurrentStack();
            if (st != null)
            {
                if (st is NumericalStack)
                {
                    if (dblStack.Count > 0)
                    {
                        double s = dblStack.Pop();
                        dblStack.Push(((NumericalStack)st).findValue(s));
                    }
                }
                else
                {
                    if (strStack.Count > 0)
                    {
                        string s = strStack.Pop();
                        dblStack.Push(((StringStack)st).findValue(s));
                    }
                }
            }
        }

        private void PeekInternalStack()
        {
            InternalStack st = GetCurrentStack();
            if (st != null)
            {
                if (st is NumericalStack)
                {
                    dblStack.Push(((NumericalStack)st).peek());
                }
                else
                {
                    strStack.Push(((StringStack)st).peek());
                }
            }
        }

        /// <summary>
        /// "next": reads the array round-robin through its iterator, so with three elements
        /// successive calls read indexes 0, 1, 2, 0. "rset" starts it again at 0.
        /// </summary>
        private void NextInternalStack()
        {
            InternalStack st = GetCurrentStack();
            if (st != null)
            {
                if (st.iterator>= st.count())
                {
                    st.iterator = 0;
                }
                if (st is NumericalStack)
                {
                    dblStack.Push(((NumericalStack)st).get(st.iterator));
                }
                else
                {
                    strStack.Push(((StringStack)st).get(st.iterator));
                }
                st.iterator++;
            }
        }

        private void ReverseInternalStack()
        {
            InternalStack st = GetCurrentStack();
            if (st != null)
            {
                st.reverse();
            }
        }

        private void SortAscInternalStack()
        {
            InternalStack st = GetCurrentStack();
            if (st != null)
            {
                st.sortasc();
            }
        }

        private void SortDescInternalStack()
        {
            InternalStack st = GetCurrentStack();
            if (st != null)
            {
                st.sortdesc();
            }
        }

        private void ResetInternalStack()
        {
            InternalStack st = GetCurrentStack();
            if (st != null)
            {
                st.iterator = 0;
            }
        }

        private void PopInternalStack()
        {
            InternalStack st = GetCurrentStack();
            if (st != null)
            {
                if (st is NumericalStack)
                {
                    dblStack.Push(((NumericalStack)st).pop());
                }
                else
                {
                    strStack.Push(((StringStack)st).pop());
                }
            }
        }

        /// <summary>
        /// The value moves from the operand stack into the array. With an empty operand stack, the
        /// selection is still consumed.
        /// </summary>
        private void PushInternalStack()
        {
            InternalStack st = GetCurrentStack();
            if (st != null)
            {
                if (st is NumericalStack)
                {
                    if (dblStack.Count > 0)
                    {
                        double s = dblStack.Pop();
                        ((NumericalStack)st).push(s);
                    }
                }
                else
                {
                    if (strStack.Count > 0)
                    {
                        string s = strStack.Pop();
                        ((StringStack)st).push(s);
                    }
                }
            }
        }

        /// <summary>
        /// "get": the index comes from the number stack for both array kinds.
        /// </summary>
        private void GetInternalStack()
        {
            InternalStack st = GetCurrentStack();
            if (st != null)
            {
                if (st is NumericalStack)
                {
                    if (dblStack.Count > 0)
                    {
                        double s = dblStack.Pop();
                        dblStack.Push(((NumericalStack)st).get(Convert.ToInt32(s)));
                    }
                }
                else
                {
                    if (dblStack.Count > 0)
                    {
                        double s = dblStack.Pop();
                        strStack.Push(((StringStack)st).get(Convert.ToInt32(s)));
                    }
                }
            }
        }

        /// <summary>
        /// "set": numeric arrays take the value below the index, as in "value index set". String
        /// arrays take the string from the string stack and the index from the number stack.
        /// </summary>
        private void SetInternalStack()
        {
            InternalStack st = GetCurrentStack();
            if (st != null)
            {
                if (st is NumericalStack)
                {
                    if (dblStack.Count > 1)
                    {
                        double i = dblStack.Pop();
                        double v = dblStack.Pop();
                        ((NumericalStack)st).set(Convert.ToInt32(i), v);
                    }
                }
                else
                {
                    if(strStack.Count>0 && dblStack.Count > 0)
                    {
                        string v = strStack.Pop();
                        double i = dblStack.Pop();
                        ((StringStack)st).set(Convert.ToInt32(i), v);
                    }
                }
            }
        }

        private void CountInternalStack()
        {
            InternalStack st = GetCurrentStack();
            if (st != null)
            {
                dblStack.Push(st.count());
            }
        }


        /// <summary>
        /// Pops the pending selection even when the name is not found in RPNGlobal.internalStacks.
        /// No selection or an unknown name gives null, and the calling operation then skips its
        /// work.
        /// </summary>
        private InternalStack GetCurrentStack()
        {
            if (stackStack.Count>0)
            {
                string stackName = stackStack.Pop();
                if (RPNGlobal.internalStacks.TryGetValue(stackName, out InternalStack st))
                {
                    return st;
                }
            }
            return null;
        }


        /// <summary>
        /// Map counterpart of GetCurrentStack, with the same consume-on-use rule for the selection.
        /// </summary>
        private Dictionary<string, string> GetCurrentHashMap()
        {
            if (mapStack.Count > 0)
            {
                string mapName = mapStack.Pop();
                if (RPNGlobal.internalHashMaps.TryGetValue(mapName, out Dictionary<string, string> map))
                {
                    return map;
                }
            }
            return null;
        }


        /// <summary>
        /// "mget": pops a key from the string stack and reads it from the selected map. The stored
        /// value is first looked up, wrapped in parentheses, in SimVarCache.LocalVariables. If it
        /// names an internal array instead, it selects that array for the next array operation;
        /// otherwise it is pushed as text. A missing key pushes "", and with no selected map
        /// nothing is pushed.
        /// </summary>
        private void GetFromHashMap()
        {
            if (strStack.Count > 0)
            {
                string key = strStack.Pop();
                Dictionary<string, string> map = GetCurrentHashMap();
                if (map != null)
                {
                    if (map.TryGetValue(key, out string v))
                    {
                        string varName = "(" + v + ")";
                        if (SimVarCache.LocalVariables.TryGetValue(varName, out LVarValue l))
                        {
                            if (l.strVal != null)
                            {
                                strStack.Push(l.strVal);
                            }
                            else
                            {
                                dblStack.Push(l.dVal);
                            }
                        }
                        else
                        {
                            if (RPNGlobal.internalStacks.ContainsKey(v))
                            {
                                stackStack.Push(v);
                            }
                            else
                            {
                                strStack.Push(v);
                            }
                        }
                    }
                    else
                    {
                        strStack.Push("");
                    }
                }
            }
        }

        /// <summary>
        /// "mset": key on top and value below, so "'v' 'k' mset" maps k to v. An existing key is
        /// overwritten.
        /// </summary>
        private void SetToHashMap()
        {
            if (strStack.Count > 1)
            {
                string key = strStack.Pop();
                string value = strStack.Pop();
                Dictionary<string, string> map = GetCurrentHashMap();
                if (map != null)
                {
                    if (map.ContainsKey(key))
                    {
                        map[key] = value;
                    } else
                    {
                        map.Add(key, value);
                    }
                }
            }
        }

        private void RemoveFromHashMap()
        {
            if (strStack.Count > 0)
            {
                string key = strStack.Pop();
                Dictionary<string, string> map = GetCurrentHashMap();
                if (map != null)
                {
                    if (map.ContainsKey(key))
                    {
                        map.Remove(key);
                    }
                }
            }
        }


        /// <summary>
        /// "mexist": 1 when the key is present in the selected map. It pushes 0 when the key is
        /// absent, no map is selected or the string stack is empty.
        /// </summary>
        private void ExistKeyInHashMap()
        {
            if (strStack.Count > 0)
            {
                string key = strStack.Pop();
                Dictionary<string, string> map = GetCurrentHashMap();
                if (map != null)
                {
                    if (map.ContainsKey(key))
                    {
                        dblStack.Push(1);
                    } else
                    {
                        dblStack.Push(0);
                    }
                } else
                {
                    dblStack.Push(0);
                }
            } else
            {
                dblStack.Push(0);
            }
        }

        private void ClearHashMap()
        {
            Dictionary<string, string> map = GetCurrentHashMap();
            if (map != null)
            {
                map.Clear();
            }
        }


        /// <summary>
        /// Joins tokens until the parentheses balance, then recognises array and map selections,
        /// one-shot and speech commands, entries of AaoCmdList.AaoCommands and "(RPNDEBUG)". It
        /// returns true when the command was handled or threw. It returns false when no form
        /// matched, and evalrpn then keeps treating the first token.
        /// </summary>
        private bool ProcessCommand(string farCmd, Stack<string> tks)
        {
            try
            {
                string cmd = farCmd;
                // "(SPEAK:hello" has depth 1, and joining "world)" brings it to 0.
                int openPars = GetPareLevel(cmd);
                while (tks.Count > 0 && openPars != 0){
                    string ntk = tks.Pop();
                    cmd = cmd + " " + ntk;
                    openPars = openPars + GetPareLevel(ntk);
                }
                // For "(NUMARR:name:cap)" the trailing ")" is cut and the rest split on ':', so
                // the name cannot contain ':'. The array is created only when the name is new, and
                // the name is then pushed as the selection for the next array operation. An
                // unparsable capacity throws into the inner catch and selects nothing.
                if (cmd.StartsWith("(NUMARR:"))
                {
                    // expected format: (NUMARR:arrayLabel:arrayCapacity)
                    string[] ops = cmd.Substring(0,cmd.Length-1).Split(new char[] { ':' });
                    if (ops.Length == 3)
                    {
                        try
                        {
                            if (!validationMode)
                            {
                                if (!RPNGlobal.internalStacks.ContainsKey(ops[1]))
                                {
                                    NumericalStack nst = new NumericalStack();
                                    nst.capacity = int.Parse(ops[2]);
                                    RPNGlobal.internalStacks.Add(ops[1], nst);
                                }
                                stackStack.Push(ops[1]);
                            }
                        } catch {
                            // nothing to do
                        }
                    } else if (ops.Length == 2)
                    {
                        try
                        {
                            if (!validationMode)
                            {
                                if (!RPNGlobal.internalStacks.ContainsKey(ops[1]))
                                {
                                    NumericalStack nst = new NumericalStack();
                                    nst.capacity = 0;
                                    RPNGlobal.internalStacks.Add(ops[1], nst);
                                }
                                stackStack.Push(ops[1]);
                            }
                        }
                        catch
                        {
                            // nothing to do
                        }
                    }
                    else
                    {
                        // Any other number of parts is recorded in errorOps, but the command still
                        // counts as handled.
                        errorOps.Add(cmd);
                    }
                    return true;
                }
                else if (cmd.StartsWith("(STRARR:"))
                {
                    // expected format: (STRARR:arrayLabel:arrayCapacity)
                    string[] ops = cmd.Substring(0, cmd.Length-1).Split(new char[] { ':' });
                    // String arrays follow the same rules as numeric arrays, with a StringStack
                    // created for a new name.
                    if (ops.Length == 3)
                    {
                        try
                        {
                            if (!validationMode)
                            {
                                if (!RPNGlobal.internalStacks.ContainsKey(ops[1]))
                                {
                                    StringStack nst = new StringStack();
                                    nst.capacity = int.Parse(ops[2]);
                                    RPNGlobal.internalStacks.Add(ops[1], nst);
                                }
                                stackStack.Push(ops[1]);
                            }
                        }
                        catch {
                            // nothing to do
                        }
                    }
                    else if (ops.Length == 2)
                    {
                        try
                        {
                            if (!validationMode)
                            {
                                if (!RPNGlobal.internalStacks.ContainsKey(ops[1]))
                                {
                                    StringStack nst = new StringStack();
                                    nst.capacity = 0;
                                    RPNGlobal.internalStacks.Add(ops[1], nst);
                                }
                                stackStack.Push(ops[1]);
                            }
                        }
                        catch
                        {
                            // nothing to do
                        }
                    }
                    else
                    {
                        errorOps.Add(cmd);
                    }
                    return true;
                }
                else if (cmd.StartsWith("(HASHMAP:"))
                {
                    // expected format: (HASHMAP:mapLabel)
                    string[] ops = cmd.Substring(0, cmd.Length - 1).Split(new char[] { ':' });
                    // "(HASHMAP:name)" creates the map when the name is new and selects it for the
                    // next map operation.
                    if (ops.Length == 2)
                    {
                        try
                        {
                            if (!validationMode)
                            {
                                if (!RPNGlobal.internalHashMaps.ContainsKey(ops[1]))
                                {
                                    Dictionary<string, string> nst = new Dictionary<string, string>();
                                    RPNGlobal.internalHashMaps.Add(ops[1], nst);
                                }
                                mapStack.Push(ops[1]);
                            }
                        }
                        catch
                        {
                            // nothing to do
                        }
                    } 
                    else
                    {
                        errorOps.Add(cmd);
                    }

                    return true;
                }
                else if (cmd.Contains("(ONESHOT)"))
                {
                    // "(ONESHOT)" anywhere in the command emits the whole joined command
                    // unchanged.
                    assiList.Add(new RPNAssignment(cmd));
                    return true;
                }
                else if (cmd.StartsWith("(SPEAK:") || cmd.StartsWith("(SPEAKBLK:")) {
                    // Placeholders %1..%9 take numbers and %s1..%s9 take strings from the stacks
                    // before the command is emitted.
                    if (cmd.Contains("%"))
                    {
                        Stack<string> vool = new Stack<string>();
                        // Numbers are taken for %1, %2 and so on, up to the first index absent
                        // from the text. Popping top first into a stack and then filling from %1
                        // gives %1 the deeper value, so after "10 20" the text "%1 %2" becomes "10
                        // 20".
                        for (int i = 1; i <= 9; i++)
                        {
                            if (!cmd.Contains("%"+i))
                            {
                                break;    
                            }
                            if (dblStack.Count > 0)
                            {
                                vool.Push(dblStack.Pop().ToString(CultureInfo.InvariantCulture));
                            }
                        }
                        var anzVool = vool.Count;
                        for (int i = 1; i <= anzVool; i++)
                        {
                            cmd = cmd.Replace("%" + i, vool.Pop());
                        }
                        var sStack = new Dictionary<string, string>();
                        // Strings are popped from %s9 downward, so the highest placeholder takes
                        // the top string and push order matches placeholder order. A suffix u, l
                        // or s asks for upper case, lower case or spelled-out text, and only one
                        // form per index is filled.
                        for (int i = 9; i >= 1; i--)
                        {
                            if (strStack.Count > 0)
                            {
                                if (cmd.Contains("%s" + i + "u"))
                                {
                                    sStack.Add("%s" + i + "u", strStack.Pop());
                                } else if (cmd.Contains("%s" + i + "l"))
                                {
                                    sStack.Add("%s" + i + "l", strStack.Pop());
                                } else if (cmd.Contains("%s" + i + "s"))
                                {
                                    sStack.Add("%s" + i + "s", strStack.Pop());
                                }
                                else if (cmd.Contains("%s" + i))
                                {
                                    sStack.Add("%s" + i, strStack.Pop());
                                }
                            }
                        }
                        foreach (string g in sStack.Keys)
                        {
                            if (g.EndsWith("u"))
                            {
                                cmd = cmd.Replace(g, sStack[g].ToUpper());
                            }
                            else if (g.EndsWith("l"))
                            {
                                cmd = cmd.Replace(g, sStack[g].ToLower());
                            }
                            else if (g.EndsWith("s"))
                            { 
                                // Spelled text is produced by Spell from the lower-cased string.
                                cmd = cmd.Replace(g, Spell(sStack[g].ToLower()));
                            }
                            else
                            {
                                cmd = cmd.Replace(g, sStack[g]);
                            }
                        }
                    }
                    assiList.Add(new RPNAssignment(cmd));
                    return true;

                }
                // Commands whose prefix appears in AaoCmdList.AaoCommands get the same number
                // filling. Strings are taken from %s1 upward until an index is absent, and popping
                // into a stack again gives %s1 the deepest of the taken strings.
                foreach (string aaoCmd in AaoCmdList.AaoCommands)
                {
                    if (cmd.StartsWith(aaoCmd))
                    {
                        if (cmd.Contains("%"))
                        {
                            Stack<string> vool = new Stack<string>();
                            for (int i = 1; i <= 9; i++)
                            {
                                if (!cmd.Contains("%" + i))
                                {
                                    break;
                                }
                                if (dblStack.Count > 0)
                                {
                                    vool.Push(dblStack.Pop().ToString(CultureInfo.InvariantCulture));
                                }
                            }
                            var anzVool = vool.Count;
                            for (int i = 1; i <= anzVool; i++)
                            {
                                cmd = cmd.Replace("%" + i, vool.Pop());
                            }
                            vool.Clear();
                            for (int i = 1; i <= 9; i++)
                            {
                                if (!cmd.Contains("%s" + i))
                                {
                                    break;
                                }
                                if (strStack.Count > 0)
                                {
                                    vool.Push(strStack.Pop());
                                }
                            }
                            anzVool = vool.Count;
                            for (int i = 1; i <= anzVool; i++)
                            {
                                cmd = cmd.Replace("%s" + i, vool.Pop());
                            }
                        }
                        assiList.Add(new RPNAssignment(cmd));
                        return true;
                    }
                }
                // "(RPNDEBUG)" switches Definitions.Instance.TestRpnCommands on for every parser
                // and clears this instance's error lists. Unknown tokens then throw on their first
                // occurrence.
                if (cmd.StartsWith("(RPNDEBUG)"))
                {
                    Definitions.Instance.TestRpnCommands = true;
                    errorOps.Clear();
                    errStrs.Clear();
                    return true;
                }
            } catch
            {
                // Any exception counts as handled, so the token and the parts joined to it are
                // dropped without a record.
                return true;
            }

            return false;
        }


        /// <summary>
        /// Spells text as phonetic-alphabet words, each followed by a blank, so "a1" gives "alpha
        /// one " and "." gives "decimal ". Characters without a word, including '/', are skipped.
        /// </summary>
        private string Spell(string source)
        {
            string result = "";
            for (int i = 0; i < source.Length; i++)
            {
                switch (source.ToLower()[i])
                {
                    case '/':
                        continue;
                    case 'a':
                        result = result + "alpha ";
                        continue;
                    case 'b':
                        result = result + "bravo ";
                        continue;
                    case 'c':
                        result = result + "charlie ";
                        continue;
                    case 'd':
                        result = result + "delta ";
                        continue;
                    case 'e':
                        result = result + "echo ";
                        continue;
                    case 'f':
                        result = result + "foxtrot ";
                        continue;
                    case 'g':
                        result = result + "golf ";
                        continue;
                    case 'h':
                        result = result + "hotel ";
                        continue;
                    case 'i':
                        result = result + "india ";
                        continue;
                    case 'j':
                        result = result + "juliet ";
                        continue;
                    case 'k':
                        result = result + "kilo ";
                        continue;
                    case 'l':
                        result = result + "lima ";
                        continue;
                    case 'm':
                        result = result + "mike ";
                        continue;
                    case 'n':
                        result = result + "november ";
                        continue;
                    case 'o':
                        result = result + "oscar ";
                        continue;
                    case 'p':
                        result = result + "papa ";
                        continue;
                    case 'q':
                        result = result + "quebec ";
                        continue;
                    case 'r':
                        result = result + "romeo ";
                        continue;
                    case 's':
                        result = result + "sierra ";
                        continue;
                    case 't':
                        result = result + "tango ";
                        continue;
                    case 'u':
                        result = result + "uniform ";
                        continue;
                    case 'v':
                        result = result + "victor ";
                        continue;
                    case 'w':
                        result = result + "whiskey ";
                        continue;
                    case 'x':
                        result = result + "xray ";
                        continue;
                    case 'y':
                        result = result + "yankee ";
                        continue;
                    case 'z':
                        result = result + "zulu ";
                        continue;
                    case '0':
                        result = result + "zero ";
                        continue;
                    case '1':
                        result = result + "one ";
                        continue;
                    case '2':
                        result = result + "two ";
                        continue;
                    case '3':
                        result = result + "three ";
                        continue;
                    case '4':
                        result = result + "four ";
                        continue;
                    case '5':
                        result = result + "five ";
                        continue;
                    case '6':
                        result = result + "six ";
                        continue;
                    case '7':
                        result = result + "seven ";
                        continue;
                    case '8':
                        result = result + "eight ";
                        continue;
                    case '9':
                        result = result + "niner ";
                        continue;
                    case '.':
                        result = result + "decimal ";
                        continue;
                }
            }
            return result;
        }


        /// <summary>
        /// Net parenthesis depth of the text: "(a(b)" gives 1, and "x)" gives -1.
        /// </summary>
        private int GetPareLevel(string check)
        {
            int result = 0;
            for (int i = 0; i < check.Length; i++)
            {
                if (check[i] == '(')
                {
                    result++;
                } else if (check[i]==')')
                {
                    result--;
                }
            }
            return result;
        }


        /// <summary>
        /// Renders a display template by copying plain text and replacing each "%expr%" with its
        /// evaluated text. A "!format!" section, an "{if}...{end}" conditional or a
        /// "{case}...{end}" selection after the expression decides how. Expressions run through
        /// InnerParse or InnerStringParse on the running script's stacks. Any exception turns the
        /// whole result into "ERR".
        /// </summary>
        private string EvalDisplayString(string dispStr)
        {
            string result = "";
            try
            {
                int prevIndex = 0;
                // Removes the blanks placed inside braces during tokenizing, so "{ if }" is
                // matched as "{if}" again.
                string ds = dispStr.Replace("{ ", "{").Replace(" }", "}");
                int i = ds.IndexOf("%");
                while (i >= 0)
                {
                    if (i > prevIndex)
                    {
                        result += ds.Substring(prevIndex, i - prevIndex);
                    }
                    int j = ds.IndexOf("%", i + 1);
                    // When the character after the candidate closing '%' is neither '!' nor '{',
                    // that '%' counts as part of the expression and the next '%' closes it. For
                    // "%l0 10 % %!d!" the expression is "l0 10 % ". Only one such '%' is skipped.
                    if (ds.Length > j && ds[j + 1] != '!' && ds[j + 1] != '{')
                    {
                        j = ds.IndexOf("%", j + 1);
                    }
                    if (j > i)
                    {
                        string inner = ds.Substring(i + 1, j-i-1);
                        String rest = ds.Substring(j + 1);
                        if(rest.StartsWith("!"))
                        {
                            // j is moved onto the closing '!' so copying resumes after the format
                            // section.
                            int e = rest.IndexOf("!",1);
                            string format = rest.Substring(1,e-1);
                            j = j + format.Length + 2;
                            // string
                            if (format.EndsWith("s"))
                            {
                                string calc = InnerStringParse(inner);
                                // String format: a width before "s" pads with leading blanks, and
                                // a negative width with trailing blanks. With "ab", "6s" gives "
                                // ab" and "-6s" gives "ab    "; longer text is not cut.
                                string strval = format.Substring(0, format.Length - 1);
                                if (strval.Length > 0)
                                {
                                    try
                                    {
                                        if (strval.StartsWith("-"))
                                        {
                                            for (int ind = int.Parse(strval.Substring(1)); calc.Length < ind; calc += " ") { }
                                        }
                                        else
                                        {
                                            for (int ind = int.Parse(strval); calc.Length < ind; calc = " " + calc) { }
                                        }
                                    } catch
                                    {
                                    }
                                }
                                result += calc;
                            }
                            else
                            {

                                double calc = InnerParse(inner);
                                // float
                                if (format.EndsWith("f"))
                                {
                                    string fmt = format.Substring(0, format.Length - 1);
                                    // A leading "+" adds a plus sign for positive values only;
                                    // zero and negatives get none.
                                    if (fmt.StartsWith("+"))
                                    {
                                        if (calc > 0)
                                        {
                                            result += "+";
                                        }
                                        fmt = fmt.Substring(1);
                                    }
                                    // Zero-padded float: "05.2f" builds "{0,5:00000.00}", so
                                    // 3.14159 gives "00003.14".
                                    if (fmt.Length >= 2 && fmt[0] == '0' && fmt[1] != '.')
                                    {
                                        fmt = fmt.Substring(1);
                                        string[] lr = fmt.Split(new char[] { '.' });
                                        if (lr.Length == 2)
                                        {
                                            string form = "{0," + lr[0] + ":";
                                            for (int ind = 0; ind < int.Parse(lr[0]); ind++)
                                            {
                                                form += "0";
                                            }
                                            form += ".";
                                            for (int ind = 0; ind < int.Parse(lr[1]); ind++)
                                            {
                                                form += "0";
                                            }
                                            form += "}";
                                            result += string.Format(CultureInfo.InvariantCulture, form, calc);
                                        }
                                    }
                                    else
                                    {
                                        // A leading non-digit other than '.', such as a blank, is
                                        // dropped. "5.2f" then builds "{0,5:###.00}", so 3.14159
                                        // gives " 3.14" and 0.5 gives "  .50". A format without
                                        // '.' writes nothing.
                                        if (fmt.Length > 0 && !char.IsDigit(fmt[0]) && fmt[0] != '.')
                                        {
                                            fmt = fmt.Substring(1);
                                        }
                                        string[] lr = fmt.Split(new char[] { '.' });
                                        if (lr.Length == 2)
                                        {
                                            string form = (lr[0].Length > 0 ? "{0," + lr[0] : "{0") + ":###.";
                                            for (int ind = 0; ind < int.Parse(lr[1]); ind++)
                                            {
                                                form += "0";
                                            }
                                            form += "}";
                                            result += string.Format(CultureInfo.InvariantCulture, form, calc);
                                        }
                                    }
                                }
                                // integer
                                else if (format.EndsWith("d"))
                                {
                                    // Integer format: "03d" pads with zeros and " 3d" with blanks
                                    // to the given width. Convert.ToInt32 rounds halves to even,
                                    // so 2.5 prints as 2.
                                    string fmt = format.Substring(0, format.Length - 1);
                                    string fillChar = "";
                                    int fillNum = 0;
                                    try
                                    {
                                        if (fmt.StartsWith("+"))
                                        {
                                            if (calc > 0)
                                            {
                                                result += "+";
                                            }
                                            fmt = fmt.Substring(1);
                                        }
                                        if (fmt.StartsWith("0"))
                                        {
                                            fillChar = "0";
                                            fillNum = int.Parse(fmt.Substring(1));
                                        }
                                        else if (fmt.StartsWith(" "))
                                        {
                                            fillChar = " ";
                                            fillNum = int.Parse(fmt.Substring(1));
                                        }
                                    } catch
                                    {
                                    }
                                    string temp = Convert.ToInt32(calc).ToString("D", CultureInfo.InvariantCulture);
                                    // The sign is written before padding, so -7 with "03d" gives
                                    // "-007".
                                    if (temp.StartsWith("-"))
                                    {
                                        result = result + "-";
                                        temp = temp.Substring(1);
                                    }
                                    while (temp.Length < fillNum)
                                    {
                                        temp = fillChar + temp;
                                    }
                                    result = result + temp;
                                }
                            }
                        } else if (rest.StartsWith("{if}"))
                        {
                            // conditional
                            double calc = InnerParse(inner);
                            // With "%l0%{if}ON{else}OFF{end}" the branches are "ON" and "OFF".
                            // "ON" is chosen only when the value is exactly 1, so 2 selects "OFF".
                            // Without "{else}", a value other than 1 adds nothing. The first
                            // "{end}" closes the conditional.
                            int j1 = rest.IndexOf("{end}", 1);
                            int j2 = rest.IndexOf("{else}", 1);
                            string krets = rest.Substring(0, j1 + 5);
                            // j moves onto the last '}' of "{end}", so copying resumes right after
                            // it.
                            j = j + krets.Length;
                            if (j2 > 0 && j2 < j1)
                            {
                                if (calc == 1)
                                {
                                    result += EvalDisplayString(rest.Substring(4, j2 - 4));
                                }
                                else
                                {
                                    result += EvalDisplayString(rest.Substring(j2 + 6, j1 - j2 - 6));
                                }
                            }
                            else
                            {
                                if (calc == 1)
                                {
                                    result += EvalDisplayString(rest.Substring(4, j1 - 4));
                                }
                            }
                        } else if (rest.StartsWith("{case}"))
                        {
                            // case selection
                            double calc = InnerParse(inner);
                            int j1 = rest.IndexOf("{end}", 1);
                            string krets = rest.Substring(0, j1 + 5);
                            j = j + krets.Length;
                            // The case value is rounded and matched against the "{:n}" labels by
                            // ParseCase; the text of the matching label is rendered recursively.
                            ParsedIf js = ParseCase(rest, Convert.ToInt32(calc));
                            result += EvalDisplayString(js.mainString);
                        }
                    }
                    // With no closing '%' the scan stops, and the rest is copied as plain text.
                    if (j < 0)
                    {
                        i = -1;
                    }
                    else
                    {
                        prevIndex = j + 1;
                        i = ds.IndexOf("%", j + 1);
                    }
                }
                if (prevIndex < ds.Length)
                {
                    result += ds.Substring(prevIndex);
                }
                // A template that produced no text at all returns the template unchanged rather
                // than an empty string.
                if (result.Length == 0)
                {
                    return dispStr;
                }
            }
            catch
            {
                result = "ERR";
            }
            return result;
        }

        /// <summary>
        /// Scans the case text for "{:n}" labels; for a one-character label such as "{:1}" that
        /// character is compared with the index's decimal text. On the first match it collects the
        /// text after the label up to the next '{', so "{case}{:0}OFF{:1}ON{end}" with 1 gives
        /// "ON". The scan ends at the first '{' followed by "en", with mainString still null when
        /// nothing matched; with no such marker null is returned.
        /// </summary>
        private ParsedIf ParseCase(string ifstr, int index)
        {
            ParsedIf result = new ParsedIf();
            string indstr = index.ToString() ?? "";
            int length = ifstr.Length;
            for (int i = 0; i < length; i++)
            {
                if (ifstr[i] == '{')
                {
                    if (result.mainString == null && i < length && ifstr[i + 1] == ':')
                    {
                        string hit = ifstr[i + 2] + "";
                        if (ifstr[i + 3] != '}')
                        {
                            hit = ifstr[i + 3] + "";
                        }
                        if (hit.Equals(indstr))
                        {
                            while (i < length && ifstr[i] != '}')
                            {
                                i++;
                            }
                            i++;
                            result.mainString = "";
                            while (i < length && ifstr[i] != '{')
                            {
                                result.mainString += ifstr[i];
                                i++;
                            }
                        }
                    }
                    if (i < length - 3 && ifstr[i + 1] == 'e' && ifstr[i + 2] == 'n')
                    {
                        result.endPos = i;
                        return result;
                    }
                }
            }
            return null;
        }
    }
}
