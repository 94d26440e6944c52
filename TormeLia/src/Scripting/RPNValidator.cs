using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace TormeLia.Scripting
{
    /// <summary>
    /// Checks script rows in the editor with the program's own RPN parser in validation mode, so no
    /// arrays or maps are created while typing.
    /// </summary>
    public class RPNValidator
    {
        private RPNParser parser = new RPNParser(false, true);

        /// <summary>
        /// Assignments are renamed to the parser's own form as the script runner does before it
        /// parses, and variable reads are replaced by a value of their kind. Unknown operators and
        /// rows the parser fails on are added to errList, and the row is then reported as invalid.
        /// </summary>
        public bool IsRpnValid(string row, List<string> errList)
        {
            string rpn = (row ?? "").Trim();
            // Macro definitions and code the simulator runs itself (SIMPROC) are not parsed by the runner.
            if (rpn.Length == 0 || rpn.StartsWith(";") || rpn.Contains("<Macro") || rpn.Contains("</Macro>") || rpn.StartsWith("SIMPROC:") || rpn.StartsWith("(SIMPROC)"))
            {
                return true;
            }

            // A checklist or conversation "*reminder*" is a script of its own; a "[condition] action" gate has
            // its condition (unless empty, a number or "*confirmations*"; "|SKIP" cut off) and its action.
            if (rpn.Length > 1 && rpn.StartsWith("*") && rpn.EndsWith("*"))
            {
                return IsRpnValid(rpn.Substring(1, rpn.Length - 2), errList);
            }
            int close = rpn.StartsWith("[") ? rpn.IndexOf("]") : -1;
            if (close > 0)
            {
                string condition = rpn.Substring(1, close - 1);
                int skip = condition.IndexOf("|SKIP");
                bool conditionOk = condition.StartsWith("*") || IsRpnValid(skip > 0 ? condition.Substring(0, skip) : condition, errList);
                return IsRpnValid(rpn.Substring(close + 1), errList) && conditionOk;
            }

            // A listener or repeat header is taken off as the runner does: its RPN condition (before a
            // "|remote" part) and the code it runs are checked each on its own.
            if (rpn.StartsWith("(LISTEN_FOR_") || rpn.StartsWith("(REPEAT_"))
            {
                int depth = 0, colon = rpn.IndexOf(':');
                for (close = 0; close < rpn.Length; close++)
                {
                    depth += rpn[close] == '(' ? 1 : rpn[close] == ')' ? -1 : 0;
                    if (depth == 0 && colon > 0 && colon < close)
                    {
                        bool conditionOk = !rpn.Substring(0, colon).EndsWith("_RPN") || IsRpnValid(rpn.Substring(colon + 1, close - colon - 1).Split('|')[0], errList);
                        return IsRpnValid(rpn.Substring(close + 1), errList) && conditionOk;
                    }
                }
            }

            // "@name" stands for a macro or a local variable's value.
            rpn = Regex.Replace(rpn, @"@[^\s()]+", "1");

            int queries = 0;
            int smi = rpn.IndexOf("(>");
            while (smi >= 0)
            {
                int end = rpn.IndexOf(")", smi);
                if (end < 0)
                {
                    break;
                }
                string item = rpn.Substring(smi, end - smi + 1);
                string repl = item;
                if (item.Contains(":"))
                {
                    if (item.Contains(", String") || item.Contains("WINVAR"))
                    {
                        repl = "(>R:assiStrvar" + (queries++) + ")";
                    }
                    else if (item.Contains("K:2:") || item.Contains("K:3:") || item.Contains("K:4:") || item.Contains("K:5:"))
                    {
                        char n = item.Contains("K:2:") ? '2' : item.Contains("K:3:") ? '3' : item.Contains("K:4:") ? '4' : '5';
                        repl = "(>R:assiMultivar|" + n + "|" + (queries++) + ")";
                    }
                    else
                    {
                        repl = "(>R:assivar" + (queries++) + ")";
                    }
                }
                rpn = rpn.Substring(0, smi) + repl + rpn.Substring(end + 1);
                smi = rpn.IndexOf("(>", smi + repl.Length);
            }

            foreach (string varGetHeader in Definitions.varGetHeaders.Concat(new[] { "(S:", "(WINVAR:" }))
            {
                int varStart = rpn.IndexOf(varGetHeader);
                while (varStart >= 0)
                {
                    int varEnd = rpn.IndexOf(")", varStart);
                    if (varEnd < 0)
                    {
                        break;
                    }
                    string varKey = rpn.Substring(varStart, varEnd - varStart + 1);
                    rpn = rpn.Replace(varKey, varKey.Contains(", String") || varGetHeader == "(WINVAR:" ? "''" : "1");
                    varStart = rpn.IndexOf(varGetHeader);
                }
            }

            parser.ResetErrors();
            parser.ParseScript(rpn);

            foreach (string op in parser.errorOps)
            {
                errList.Add("Unknown operator: " + op);
            }
            foreach (string str in parser.errStrs)
            {
                errList.Add("Error in: " + str);
            }
            return parser.errorOps.Count == 0 && parser.errStrs.Count == 0;
        }
    }
}
