using System.Collections.Generic;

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
            if (rpn.Length == 0 || rpn.StartsWith(";"))
            {
                return true;
            }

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

            foreach (string varGetHeader in Definitions.varGetHeaders)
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
                    rpn = rpn.Replace(varKey, varKey.Contains(", String") ? "''" : "1");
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
