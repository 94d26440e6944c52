namespace TormeLia
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO.Ports;
	using System.Text;
	using System.Timers;
	using System.Windows;
	using TormeLia.Scripting;
	using TormeLia.SaitekPanels.XmlConfiguration;
	using Microsoft.FlightSimulator.SimConnect;

	/// <summary>
	/// RPN (Reverse Polish Notation) expression Parser.
	/// Also handles conditional formatting.
	/// </summary>
	public class RPNParserOld
	{
		private char[] sp = new char[] { ' ', '\t' };

		private Stack<double> dblStack;

		private Stack<string> strStack;

		/// <summary>
		/// Register tokens s, sp and l accept numbers 0 to 49.
		/// </summary>
		private double[] registers = new double[50];

		private List<RPNAssignment> assiList;

		public List<string> errorOps = new List<string>();

		public List<string> errStrs = new List<string>();

		private List<ConditionalFormatting> condStrStack;

		private Stack<string> stackStack;

		private Random rand = new Random(DateTime.Now.Millisecond);

		public CultureInfo culture;

		public NumberFormatInfo numberFormat;

		/// <summary>
		///     Gets or sets a value indicating whether the parsing in progress.
		/// </summary>
		public bool locked;

		private const double degToRadFactor = Math.PI / 180;

		private const double radToDegFactor = 180 / Math.PI;

		private const double twoPi = 2 * Math.PI;

		private bool logOutput;

		/// <summary>
		/// Internal math stacks, which may be numerical or strings.
		/// </summary>
		public static Dictionary<string, InternalStack> internalStacks = new Dictionary<string, InternalStack>();

		/// <summary>
		/// Initializes a new instance of the <see cref="RPNParserOld"/> class.
		/// </summary>
		/// <param name="logOutput">Should errors in the evaluation be logged. Pass false for the instances that get used for display strings.</param>
		public RPNParserOld(bool logOutput)
		{
			// A fixed culture keeps "." as the decimal separator in formatted output whatever the
			// system locale is.
			this.culture = new CultureInfo("en-US");
			this.numberFormat = this.culture.NumberFormat;
			this.logOutput = logOutput;
		}

		/// <summary>
		/// Clears the error operators and error expressions lists.
		/// </summary>
		public void ResetErrors()
		{
			this.errorOps.Clear();
			this.errStrs.Clear();
		}

		/// <summary>
		/// Clears the internal RPN stacks.
		/// </summary>
		public void ClearStacks()
		{
			internalStacks.Clear();
			this.ResetErrors();
		}

		/// <summary>
		///     Parse a RPN expression.
		/// </summary>
		/// <param name="rpnString">A blank sepearted latex type set of requests.</param>
		/// <returns>The starting value of the top of the stack or 0, if the stack is empty.</returns>
		public double Parse(string rpnString)
		{
			double result = 0;

			// A null expression is treated as empty and returns 0.
			string s = rpnString ?? string.Empty;
	   
			try
			{
				// put extra space around the internal display string brackets 
				s = s.Replace("{", "{ ");
				s = s.Replace("}", " }");

				string[] tkns = s.Split(this.sp);
				// Reversing before building the stack makes the first written token the first one
				// popped.
				Array.Reverse(tkns);
				Stack<string> st = new Stack<string>(tkns);

				// empty the stacks
				this.dblStack = new Stack<double>();
				this.assiList = new List<RPNAssignment>();

				this.evalrpn(st);

				if (this.dblStack.Count > 0)
				{
					result = this.dblStack.Pop();
				}
			}
			catch (Exception e) 
			{
				// Each failing expression is recorded and logged only once, so a display string
				// that is evaluated repeatedly does not flood the log.
				if (!this.errStrs.Contains(rpnString))
				{
					this.errStrs.Add(rpnString);
					if (this.logOutput)
					{
					   Definitions.Instance.logIt("RPN parse error " + e.Message + " <" + rpnString + ">");
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Parse a string only RPN expression.
		/// </summary>
		/// <param name="rpnString">A blank sepearted latex type set of requests.</param>
		/// <returns>The string value, or "" for an empty stack.</returns>
		public string ParseStringScript(string rpnString)
		{
			string result = string.Empty;

			string s = rpnString ?? string.Empty;

			try
			{
				// put extra space around the internal display string brackets 
				s = s.Replace("{", "{ ");
				s = s.Replace("}", " }");

				string[] tkns = s.Split(this.sp);
				Array.Reverse(tkns);
				Stack<string> st = new Stack<string>(tkns);

				// empty the stacks
				this.dblStack = new Stack<double>();
				this.strStack = new Stack<string>();
				this.assiList = new List<RPNAssignment>();

				this.evalrpn(st);

				if (this.strStack.Count > 0)
				{
					result = this.strStack.Pop();
				}
			}
			catch (Exception e)
			{
				if (!this.errStrs.Contains(rpnString))
				{
					this.errStrs.Add(rpnString);
					if (this.logOutput)
					{
					   Definitions.Instance.logIt("RPN parse error " + e.Message + " <" + rpnString + ">");
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Parse a CORERPN RPN expression without resetting the stack.
		/// </summary>
		/// <param name="rpnString">A blank sepearted latex type set of requests.</param>
		/// <returns>The starting value of the top of the stack or 0, if the stack is empty.</returns>
		public double InnerParse(string rpnString)
		{
			double result = 0;

			string s = rpnString ?? string.Empty;

			try
			{
				// put extra space around the internal display string brackets 
				s = s.Replace("{", "{ ");
				s = s.Replace("}", " }");

				string[] tkns = s.Split(this.sp);
				Array.Reverse(tkns);
				Stack<string> st = new Stack<string>(tkns);

				// These inner calls keep the current stacks, so a nested display expression can
				// see values left by the outer expression. Errors are swallowed and give 0.
				this.evalrpn(st);

				if (this.dblStack.Count > 0)
				{
					result = this.dblStack.Pop();
				}
			}
			catch
			{ 
			}

			return result;
		}

		/// <summary>
		/// Parse a string CORERPN RPN expression without resetting the stack.
		/// </summary>
		/// <param name="rpnString">A blank sepearted latex type set of requests.</param>
		/// <returns>The starting value of the top of the stack or 0, if the stack is empty.</returns>
		public string InnerStringParse(string rpnString)
		{
			string result = string.Empty;

			string s = rpnString ?? string.Empty;

			try
			{
				// put extra space around the internal display string brackets 
				s = s.Replace("{", "{ ");
				s = s.Replace("}", " }");

				string[] tkns = s.Split(this.sp);
				Array.Reverse(tkns);
				Stack<string> st = new Stack<string>(tkns);

				// The stacks are left as they are, and any failure returns an empty string.
				this.evalrpn(st);

				if (this.strStack.Count > 0)
				{
					result = this.strStack.Pop();
				}
			}
			catch
			{
			}

			return result;
		}

		/// <summary>
		/// parse a script and return the internal  list of assignments
		/// </summary>
		/// <param name="rpnString">blank seperated RPN string</param>
		/// <returns>list of commands and variable named results</returns>
		public List<RPNAssignment> ParseScript(string rpnString)
		{
			// locked is true only for the duration of the script evaluation and is cleared in
			// finally even when it fails.
			this.locked = true;

			string s = rpnString ?? string.Empty;

			try
			{
				// put extra space around the internal display string brackets 
				s = s.Replace("{", "{ ");
				s = s.Replace("}", " }");

				string[] tkns = s.Split(this.sp);
				Array.Reverse(tkns);
				Stack<string> st = new Stack<string>(tkns);

				this.dblStack = new Stack<double>();
				// This is the only entry point that recreates all four working stacks.
				this.strStack = new Stack<string>();
				this.stackStack = new Stack<string>();
				this.assiList = new List<RPNAssignment>();

				this.evalrpn(st);
				// A value left on either stack is reported as an extra assignment named "result",
				// added after the ones the script made. With nothing left, no "result" entry is
				// added.
				if (this.dblStack.Count > 0 || this.strStack.Count > 0)
				{
					RPNAssignment result = new RPNAssignment("result", 0);
					if (this.dblStack.Count > 0)
					{
						result.value = this.dblStack.Pop();
					}

					if (this.strStack.Count > 0)
					{
						result.strValue = this.strStack.Pop();
					}

					this.assiList.Add(result);
				}
			}
			catch (Exception e)
			{
				if (!this.errStrs.Contains(rpnString))
				{
					this.errStrs.Add(rpnString);
					if (this.logOutput)
					{
						Definitions.Instance.logIt("RPN parse error " + e.Message + " <" + rpnString + "> " + e.StackTrace);
					}
				}
			}
			finally
			{
				this.locked = false;
			}

			return this.assiList;
		}

		/// <summary>
		/// Parse an output string with embedded expressions.
		/// </summary>
		/// <param name="rpnString">The RPN string to parse.</param>
		/// <returns>The RPN expression.</returns>
		public string ParseString(string rpnString)
		{
			string s = rpnString ?? string.Empty;

			// Splitting on "%" turns the text into alternating literal text and expression pieces.
			// Each piece gets its own node in condStrStack, and the root keeps the first piece.
			string[] tkns = s.Split('%');

			ConditionalFormatting rootCond = new ConditionalFormatting();
			this.condStrStack = new List<ConditionalFormatting>();
			this.condStrStack.Add(rootCond);
			this.ParseGaugeText(tkns, 0, rootCond);

			return rootCond.innerRpn;
		}

		/// <summary>
		///     Parse a gauge display string looking for conditional formatting.
		///     Expression strings are wrapped in %..% markers.
		/// </summary>
		/// <param name="rpnArr">List of blank separate expression tokens</param>
		/// <param name="index">starting index in the token list</param>
		/// <param name="result">conditional formatting results</param>
		private void ParseGaugeText(string[] rpnArr, int index, ConditionalFormatting result)
		{
			if (index >= rpnArr.Length)
			{
				return;
			}

			// start an if condition?
			if (rpnArr[index].Equals("{if}"))
			{
				ConditionalFormatting newCond = new ConditionalFormatting();
				this.condStrStack.Add(newCond);

				if (index > 0)
				{
					// preceding expression is the test
					newCond.innerRpn = rpnArr[index - 1];
				}

				newCond.isTrue = new ConditionalFormatting();
				newCond.isTrue.parent = newCond;
				this.ParseGaugeText(rpnArr, index + 1, newCond.isTrue);
			}

			// else formatting for the if
			else if (rpnArr[index].Equals("{else}"))
			{
				if (result.parent != null)
				{
					if (index > 0)
					{
						result.parent.innerRpn = rpnArr[index - 1];
					}

					result.parent.isFalse = new ConditionalFormatting();
					this.ParseGaugeText(rpnArr, index + 1, result.parent.isFalse);
				}
				else
				{
					result.isFalse = new ConditionalFormatting();
					result.isFalse.parent = result;
					this.ParseGaugeText(rpnArr, index + 1, result.isFalse);
				}
			}

			// end of the if
			else if (rpnArr[index].Equals("{end}"))
			{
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

				ConditionalFormatting newCond = new ConditionalFormatting();
				this.condStrStack.Add(newCond);
				this.ParseGaugeText(rpnArr, index + 1, newCond);
			}

			// plain vanilla parsing 
			else
			{
				result.innerRpn = rpnArr[index];

				ConditionalFormatting newCond = new ConditionalFormatting();
				this.condStrStack.Add(newCond);
				this.ParseGaugeText(rpnArr, index + 1, newCond);
			}
		}

		/// <summary>
		///     Evaluate the RPN tokens.
		/// </summary>
		/// <param name="tks">RPN tokens</param>
		private void evalrpn(Stack<string> tks)
		{
			if (tks.Count == 0)
			{
				return;
			}

			// Each token costs one level of recursion, because every branch below ends by calling
			// evalrpn again on the rest. A "}" returns without recursing, which is how the true
			// branch of if{ hands control back to the if{ handler.
			string tk = tks.Pop();

			if (tk == "}")
			{
				// terminates initial parsing of a conditional format string
				return;
			}

			if (tk == "")
			{
				// empty token, nothing to evaluate
			}

			// farm out far commands first
			else if (tk.StartsWith("(") && this.ProcessCommand(tk, tks))
			{
			}

			// numeric literal
			else if (double.TryParse(tk.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double n))
			{
				this.dblStack.Push(n);
			}

			// internal stack operations
			else if (tk == "push")
			{
				this.PushInternalStack();
			}
			else if (tk == "pop")
			{
				this.PopInternalStack();
			}
			else if (tk == "peek")
			{
				this.PeekInternalStack();
			}
			else if (tk == "clear")
			{
				this.ClearInternalStack();
			}
			else if (tk == "sum")
			{
				this.SumInternalStack();
			}
			else if (tk == "avg")
			{
				this.AvgInternalStack();
			}
			else if (tk == "get")
			{
				this.GetInternalStack();
			}
			else if (tk == "set")
			{
				this.SetInternalStack();
			}
			else if (tk == "count")
			{
				this.CountInternalStack();
			}

			// basic math operations
			else if (tk == "+")
			{
				this.AddStack();
			}
			else if (tk == "-")
			{
				this.SubStack();
			}
			else if (tk == "/")
			{
				this.DivStack();
			}
			else if (tk == "*")
			{
				this.MultStack();
			}
			else if (tk == "%" || tk == "mod")
			{
				this.ModuloStack();
			}
			else if (tk == "++")
			{
				this.IncStack();
			}
			else if (tk == "--")
			{
				this.DecStack();
			}

			// conditional operations
			else if (tk == "==")
			{
				this.EqualStack();
			}
			else if (tk == "!=")
			{
				this.NotEqualStack();
			}
			else if (tk == ">=")
			{
				this.GTEqualStack();
			}
			else if (tk == "<=")
			{
				this.LTEqualStack();
			}
			else if (tk == ">")
			{
				this.GreaterStack();
			}
			else if (tk == "<")
			{
				this.LesserStack();
			}
			else if (tk == "?")
			{
				this.ChooseStack();
			}

			// bit operations
			else if (tk == "&")
			{
				this.BitAndStack();
			}
			else if (tk == "|")
			{
				this.BitOrStack();
			}
			else if (tk == "^")
			{
				this.BitXOrStack();
			}
			else if (tk == "~")
			{
				this.BitNotStack();
			}
			else if (tk == ">>")
			{
				this.ShiftRightStack();
			}
			else if (tk == "<<")
			{
				this.ShiftLeftStack();
			}
			else if (tk == "bytof")
			{
				this.BitToFloat();
			}
			else if (tk == "bytoi")
			{
				this.BitToInt();
			}

			// boolean logic
			else if (tk == "and" || tk == "&&")
			{
				this.AndStack();
			}
			else if (tk == "or" || tk == "||")
			{
				this.OrStack();
			}
			else if (tk == "not" || tk == "!")
			{
				this.NotStack();
			}

			// single arg operations
			else if (tk == "int" || tk == "flr")
			{
				this.FloorStack();
			}
			else if (tk == "rng")
			{
				this.RangeStack();
			}
			else if (tk == "cos")
			{
				this.CosStack();
			}
			else if (tk == "lg")
			{
				this.LnStack();
			}
			else if (tk == "sin")
			{
				this.SinStack();
			}
			else if (tk == "acos")
			{
				this.AcosStack();
			}
			else if (tk == "ctg")
			{
				this.CotanStack();
			}
			else if (tk == "ln")
			{
				this.LogNatStack();
			}
			else if (tk == "sqr")
			{
				this.SqrStack();
			}
			else if (tk == "asin")
			{
				this.AsinStack();
			}
			else if (tk == "eps")
			{
				this.EpsStack();
			}
			else if (tk == "log")
			{
				this.LogStack();
			}
			else if (tk == "sqrt")
			{
				this.SqrtStack();
			}
			else if (tk == "atg2")
			{
				this.Atan2Stack();
			}
			else if (tk == "exp")
			{
				this.ExpStack();
			}
			else if (tk == "tg")
			{
				this.TangentStack();
			}
			else if (tk == "atg")
			{
				this.ArcTangentStack();
			}

			// further math operations
			else if (tk == "ceil")
			{
				this.CeilStack();
			}
			else if (tk == "pow")
			{
				this.PowStack();
			}
			else if (tk == "rnd")
			{
				this.RandomStack();
			}
			else if (tk == "div")
			{
				this.IntDivStack();
			}
			else if (tk == "max")
			{
				this.MaxStack();
			}
			else if (tk == "min")
			{
				this.MinStack();
			}
			else if (tk == "near")
			{
				this.NearStack();
			}
			else if (tk == "dnor" || tk == "d360" || tk == "rdeg")
			{
				this.DNorStack();
			}
			else if (tk == "ddiff")
			{
				this.HeadingDiffStack();
			}
			else if (tk == "rddg")
			{
				this.RddgStack();
			}
			else if (tk == "dgrd")
			{
				this.DgrdStack();
			}
			else if (tk == "rnor")
			{
				this.RnorStack();
			}

			// conditional string formatting
			else if (tk.StartsWith("%"))
			{
				this.ToStringStack(tk, tks);
			}

			// string operations
			else if (tk == "lc")
			{
				this.LowerCaseStringStack();
			}
			else if (tk == "uc" || tk == "cap")
			{
				this.UpperCaseStringStack();
			}
			else if (tk == "chr")
			{
				this.ITOAStringStack();
			}
			else if (tk == "ord")
			{
				this.ATOIStringStack();
			}
			else if (tk == "scat")
			{
				this.ConcatenateStringStack();
			}
			else if (tk == "scmp")
			{
				this.CompareStringStack();
			}
			else if (tk == "scmi")
			{
				this.CompareIgnoreCaseStringStack();
			}
			else if (tk == "schr")
			{
				this.IndexOfCharStringStack();
			}
			else if (tk == "sstr")
			{
				this.IndexOfStringStack();
			}
			else if (tk == "ssub")
			{
				this.StrSubStringStack();
			}
			else if (tk == "substr")
			{
				this.SubStringStack();
			}
			else if (tk == "symb")
			{
				this.CharAtStringStack();
			}
			else if (tk == "srep")
			{
				this.ReplaceStringStack();
			}
			else if (tk == "slen")
			{
				this.StringLength();
			}
			else if (tk == "stod")
			{
				this.StringToDoubleStack();
			}

			// lat / lon
			else if (tk == "lldist")
			{
				this.LatLonDistance();
			}
			else if (tk == "llbrg")
			{
				this.LatLonBearing();
			}

			else if (tk == "procexist")
			{
				// 1 if the named process is running, otherwise 0
				this.ProcessExist();
			}
			
			else if (tk == "quit")
			{
				// quit parsing the rpn expression
				while (tks.Count > 0)
				{
					tks.Pop();
				}

				return;
			}
			else if (tk == "case")
			{
				this.CaseStack();
			}
			else if (tk == "nonlin")
			{
				this.NonlinearityStack();
			}
			else if (tk == "dec2b16")
			{
				this.Dec2BcdStack();
			}
			else if (tk == "pi")
			{
				this.dblStack.Push(Math.PI);
			}
			else if (tk == "/+/" || tk == "abs")
			{
				this.PositiveStack();
			}
			else if (tk == "/-/" || tk == "neg")
			{
				this.NegateStack();
			}
			else if (tk == "c")
			{
				this.ClearStack();
			}
			else if (tk == "d")
			{
				this.DuplicateStack();
			}
			else if (tk == "p")
			{
				this.PopAndDiscard();
			}
			else if (tk == "r")
			{
				this.ReverseStack();
			}
			else if (tk.StartsWith("'"))
			{
				this.SaveStringVar(tk, tks);
			}

			else if (tk.StartsWith("g") && tk.Length >= 2)
			{
				// A goto only moves forward: tokens are discarded until ":name" appears. If there
				// is no such label, the rest of the expression is dropped.
				this.GotoLabel(tk, tks);
			}
			
			else if (tk.StartsWith(":") && tk.Length >= 2)
			{
				this.LabelPosition();
			}
			
			else if (tk.StartsWith("sp") && tk.Length >= 3)
			{
				this.StoreAnPopRegister(tk);
			}
			
			else if (tk.StartsWith("s") && tk.Length >= 2)
			{
				this.StoreRegister(tk);
			}
			else if (tk.StartsWith("l") && tk.Length >= 2)
			{
				this.LoadRegister(tk);
			}
			else if (tk.StartsWith("(>"))
			{
				this.VarAssign(tk);
			}
			else if (tk.StartsWith("0x"))
			{
				this.HexStack(tk);
			}
			else if (tk.StartsWith("O"))
			{
				// "O17" reads octal and pushes 15. Digits that are invalid push 0.
				this.OctalStack(tk);
			}
			else if (tk == "rndsel{")
			{
				List<string> strList = new List<string>();

				// Only tokens that start with "(" are collected, joined up to their ")".
				// Everything else up to "}" is ignored.
				while (tks.Count > 0)
				{
					string arg = tks.Pop();

					if (arg.StartsWith("("))
					{
						int closedPar = arg.IndexOf(")");
						while (closedPar < 0 && tks.Count > 0)
						{
							arg = arg + " " + tks.Pop();
							closedPar = arg.IndexOf(")");
						}

						strList.Add(arg);
					}

					if (arg.Equals("}"))
					{
						break;
					}
				}

				// select a random assignment from the list 
				if (strList.Count > 0)
				{
					string cmd = strList[this.rand.Next(strList.Count)];
					// A randomly chosen "(>" assignment is stored with the value 1. Any other
					// command is stored as it is.
					if (cmd.StartsWith("(>"))
					{
						this.assiList.Add(new RPNAssignment(cmd, 1));
					}
					else
					{
						this.assiList.Add(new RPNAssignment(cmd));
					}
				}
			}
			else if (tk == "iterate{")
			{
				// need to push the commands that get repeated onto the stack
				int nested = 1;
				// With an empty number stack, the body is neither collected nor skipped, so its
				// tokens run once as ordinary tokens.
				if (this.dblStack.Count > 0)
				{
					double loopCnt = this.dblStack.Pop();
					List<string> strList = new List<string>();
					while (tks.Count > 0)
					{
						string arg = tks.Pop();
						if (arg.Equals("}next"))
						{
							// the last }next will exit after we process the list of commands 
							nested--;
							if (nested == 0)
							{
								break;
							}
						}
						else if (arg.Equals("iterate{"))
						{
							nested++;
						}

						// commands in this if space are pushed onto a string list 
						strList.Add(arg);
					}

					// the commands are then iterated through 
					if (strList.Count > 0)
					{
						// The list is reversed so that the Stack constructor pops the tokens in
						// their written order. Each pass gets a fresh copy. A fractional count
						// rounds up: 2.5 runs three times.
						strList.Reverse();
						for (int i = 0; i < loopCnt; i++)
						{
							Stack<string> tempStack = new Stack<string>(strList);
							this.evalrpn(tempStack);
						}
					}
				}
			}
			
			else if (tk == "if{")
			{
				// The condition is popped even when empty, so a bare if{ throws and the whole
				// parse ends in the caller's catch. On a non-zero test, the nested evalrpn runs up
				// to the matching "}" and returns; the rest, including any els{ block, then runs
				// through the trailing recursion, where the els{ handler skips it.
				if (this.dblStack.Pop() != 0)
				{
					// echo the following commands until we reach an els{ or else 
					this.evalrpn(tks);
				}
				else
				{
					// otherwise, jump to the els{ or }
					string arg = tks.Pop();
					// The token right after if{ was discarded above without being counted. Nested
					// if{ and els{ each add a level, so only the "}" that balances this block
					// stops the skip.
					int nested = 1;

					while (tks.Count > 0)
					{
						// get a new argument 
						arg = tks.Pop();

						if (arg.Equals("if{") || arg.Equals("els{"))
						{
							nested++;
						}

						if (arg.Equals("}"))
						{
							nested--;
							if (nested == 0)
							{
								break;
							}
						}
					}

					// if it is els
					if (tks.Count > 0)
					{
						// Only an els{ that immediately follows the skipped "}" is taken as the
						// false branch. Any other token is pushed back so the trailing recursion
						// evaluates it normally.
						arg = tks.Pop();
						if (arg.Equals("els{"))
						{
							// perform the els
							this.evalrpn(tks);
						}
						else
						{
							// put it back so the parsing ends
							tks.Push(arg);
						}
					}
				}
			}

			// else statement
			else if (tk == "els{")
			{
				// we get here only if the if{} condition successfully executed
				// so skip until we reach the matching ending token 
				string arg = tks.Pop();
				// Reached only after a true if{ branch has finished, so the whole else block is
				// skipped. The nesting count works the same way as in the if{ skip.
				int nested = 1;

				while (tks.Count > 0)
				{
					// get a new argument 
					arg = tks.Pop();

					if (arg.Equals("if{") || arg.Equals("els{"))
					{
						nested++;
					}

					if (arg.Equals("}"))
					{
						nested--;
						if (nested == 0)
						{
							break;
						}
					}
				}
			}
			
			else 
			{
				// Unknown tokens are recorded once and otherwise ignored, and evaluation carries
				// on.
				if (!this.errorOps.Contains(tk))
				{
					this.errorOps.Add(tk);
					if (this.logOutput)
					{
						Definitions.Instance.logIt("unknown RPN op: " + tk);
					}
				}
			}

			if (tks.Count > 0)
			{
				this.evalrpn(tks);
			}
			
		}

		/// <summary>
		/// create the string from the display expression
		/// decimal formats are <number of digits>.<number of decimal places> e.g. 03.2
		/// integer formats are D<width>.<leading char> e.g. D3.0 or D2. for spaces
		/// sub gauges can be nested within the parent gauge
		/// </summary>
		/// <param name="tk">token with embedded expressions</param>
		/// <param name="tks">remaining tokens to parse</param>
		private void ToStringStack(string tk, Stack<string> tks)
		{
			string expStr = tk;

			// A display expression may span several blank-separated tokens. Tokens are joined with
			// single spaces until the closing "%" appears after the first character.
			int endExpr = expStr.IndexOf("%", 1);

			while (endExpr < 0 && tks.Count > 0)
			{
				// keep track of the original tokens separated by blanks
				expStr = expStr + " " + tks.Pop();
				endExpr = expStr.IndexOf("%", 1);
			}

			// need to inspect the interiors of display strings
			endExpr = expStr.IndexOf("!");
			// When a "!format!" section follows, collection continues until its closing "!" too,
			// so EvalDisplayString receives the whole "%expr%!fmt!" text.
			if (endExpr > 0)
			{
				endExpr = expStr.IndexOf("!", endExpr + 1);
				while (endExpr < 0 && tks.Count > 0)
				{
					// keep track of the original tokens separated by blanks
					expStr = expStr + " " + tks.Pop();
					endExpr = expStr.IndexOf("!", 1);
				}
			}

			// there may be an internal display string with its own expression 
			string formattedStr = this.EvalDisplayString(expStr);

			this.strStack.Push(formattedStr);
		}

		private void LabelPosition()
		{
			// not stored just an reference point for a g goto cmd
		}

		private void DoNothing()
		{
		}

		private void ReplaceStringStack()
		{
			// find and replace last two substrings in an input string
			if (this.strStack.Count > 2)
			{
				string newVal = this.strStack.Pop();
				string oldVal = this.strStack.Pop();
				string tgt = this.strStack.Pop();

				this.strStack.Push(tgt.Replace(oldVal, newVal));
			}
		}

		private void CharAtStringStack()
		{
			if (this.strStack.Count > 0 && this.dblStack.Count > 0)
			{
				string src = this.strStack.Pop();
				int sp = Convert.ToInt32(this.dblStack.Pop());
				if (sp < src.Length)
				{
					this.strStack.Push(src[sp].ToString() ?? string.Empty);
				}
				else
				{
					this.strStack.Push(string.Empty);
				}
			}
		}

		private void StrSubStringStack()
		{
			// clip off the beginning to the end of the substring
			if (this.strStack.Count > 1)
			{
				string src = this.strStack.Pop();
				string srch = this.strStack.Pop();

				int sp = src.IndexOf(srch);
				if (sp >= 0)
				{
					this.strStack.Push(src.Substring(sp + srch.Length));
				}
				else
				{
					// clip off the entire string
					this.strStack.Push(string.Empty);
				}
			}
		}

		private void SubStringStack()
		{
			// create a substring given the offset and length parameters
			if (this.dblStack.Count > 1 && this.strStack.Count > 0)
			{
				string src = this.strStack.Pop();
				int srcLen = src.Length;

				int len = Convert.ToInt32(this.dblStack.Pop());
				int os = Convert.ToInt32(this.dblStack.Pop());

				// substr takes the offset and then the length from the number stack, with the
				// length on top. A length that reaches past the end is cut to the end, so "abcdef"
				// with 4 and 10 gives "ef".
				if (os >= srcLen)
				{
					this.strStack.Push(string.Empty);
				}
				else
				{
				    if (os + len >= srcLen)
					{
						// trim back the extraction
						len = srcLen - os;
					}

					this.strStack.Push(src.Substring(os, len));
				}
			}
		}

		private void IndexOfStringStack()
		{
			// find the offset of found string in a string or -1
			if (this.strStack.Count > 1)
			{
				string str2 = this.strStack.Pop();
				string str1 = this.strStack.Pop();

				// The string on top is searched for the one below it.
				int pos = str2.IndexOf(str1);
				this.dblStack.Push(pos);
			}
		}

		private void IndexOfCharStringStack()
		{
			// find the offset of a single char in a string or -1
			if (this.strStack.Count > 1)
			{
				string str = this.strStack.Pop();
				string ch = this.strStack.Pop();

				int pos = str.IndexOf(ch);
				this.dblStack.Push(pos);
			}
		}

		private void CompareIgnoreCaseStringStack()
		{
			// case insensitive compare between two strings 1 = match 0 = mismatch
			if (this.strStack.Count > 1)
			{
				string str2 = this.strStack.Pop();
				string str1 = this.strStack.Pop();

				if (str1.Equals(str2, StringComparison.OrdinalIgnoreCase))
				{
					this.dblStack.Push(1);
				}
				else
				{
					this.dblStack.Push(0);
				}
			}
		}

		private void CompareStringStack()
		{
			// case sensitive compare between two strings 1 = match 0 = mismatch
			if (this.strStack.Count > 1)
			{
				string str2 = this.strStack.Pop();
				string str1 = this.strStack.Pop();

				if (str1.Equals(str2))
				{
					this.dblStack.Push(1);
				}
				else
				{
					this.dblStack.Push(0);
				}
			}
		}

		private void ConcatenateStringStack()
		{
			if (this.strStack.Count > 1)
			{
				string str2 = this.strStack.Pop();
				string str1 = this.strStack.Pop();

				this.strStack.Push(str1 + str2);
			}
		}

		private void StringToDoubleStack()
		{
			if (this.strStack.Count > 0)
			{
				string ss = this.strStack.Pop();

				if (ss.Length > 0)
				{
					try
					{
						this.dblStack.Push(double.Parse(ss, CultureInfo.InvariantCulture));
					}
					catch
					{
						this.dblStack.Push(0);
					}
				}
				else
				{
					this.dblStack.Push(0);
				}
			}
		}

		private void StringLength()
		{
			if (this.strStack.Count > 0)
			{
				string ss = this.strStack.Pop();
				this.dblStack.Push(ss.Length);
			}
		}

		private void ATOIStringStack()
		{
			if (this.strStack.Count > 0)
			{
				string ss = this.strStack.Pop();

				if (ss.Length > 0)
				{
					// Characters outside ASCII become "?" under Encoding.ASCII, so ord gives 63
					// for them.
					byte[] asciiBytes = Encoding.ASCII.GetBytes(ss);
					this.dblStack.Push(asciiBytes[0]);
				}
				else
				{
					this.dblStack.Push(0);
				}
			}
		}

		private void ITOAStringStack()
		{
			if (this.dblStack.Count > 0)
			{
				int dbl = Convert.ToInt32(this.dblStack.Pop());
				// Zero and negative codes give an empty string rather than a character.
				if (dbl > 0)
				{
					this.strStack.Push(Convert.ToChar(dbl).ToString() ?? string.Empty);
				}
				else
				{
					this.strStack.Push(string.Empty);
				}
			}
		}

		private void UpperCaseStringStack()
		{
			if (this.strStack.Count > 0)
			{
				string ss = this.strStack.Pop();
				this.strStack.Push(ss.ToUpper());
			}
		}

		private void LowerCaseStringStack()
		{
			if (this.strStack.Count > 0)
			{
				string ss = this.strStack.Pop();
				this.strStack.Push(ss.ToLower());
			}
		}

		private void RnorStack()
		{
			double dg = this.dblStack.Pop();

			// The result is in the range [0, 2π). Example: -π/2 becomes 3π/2.
			while (dg < 0)
			{
				dg += twoPi;
			}

			while (dg >= twoPi)
			{
				dg -= twoPi;
			}

			this.dblStack.Push(dg);
		}

		private void DgrdStack()
		{
			double dg = this.dblStack.Pop();
			this.dblStack.Push(dg * degToRadFactor);
		}

		private void RddgStack()
		{
			double rad = this.dblStack.Pop();
			this.dblStack.Push(rad * radToDegFactor);
		}

		private void HeadingDiffStack()
		{
			double h2 = this.dblStack.Pop();
			double h1 = this.dblStack.Pop();

			this.dblStack.Push(GeoCalc.GetAngleBetween(h2, h1));
		}

		private void DNorStack()
		{
			double dg = this.dblStack.Pop();

			// The result is in the range [0, 360). Example: -90 becomes 270 and 720 becomes 0.
			while (dg < 0)
			{
				dg += 360;
			}

			while (dg >= 360)
			{
				dg -= 360;
			}

			this.dblStack.Push(dg);
		}

		private void NearStack()
		{
			double dbl = this.dblStack.Pop();
			this.dblStack.Push(Math.Round(dbl));
		}

		private void ArcTangentStack()
		{
			double d = this.dblStack.Pop();
			this.dblStack.Push(Math.Atan(d));
		}

		private void TangentStack()
		{
			double d = this.dblStack.Pop();
			this.dblStack.Push(Math.Tan(d));
		}

		private void ExpStack()
		{
			double dbl = this.dblStack.Pop();
			this.dblStack.Push(Math.Exp(dbl));
		}

		private void Atan2Stack()
		{
			double dbl2 = this.dblStack.Pop();
			double dbl1 = this.dblStack.Pop();

			this.dblStack.Push(Math.Atan2(dbl1, dbl2));
		}

		private void SqrtStack()
		{
			double dbl = this.dblStack.Pop();
			this.dblStack.Push(Math.Sqrt(dbl));
		}

		private void LogStack()
		{
			// The base is on top, so "8 2 log" gives 3.
			double b = this.dblStack.Pop();
			double d = this.dblStack.Pop();

			this.dblStack.Push(Math.Log(d, b));
		}

		private void EpsStack()
		{
			double d = this.dblStack.Pop();
			// This is the gap to the next representable double. For 1 it is about 2.22e-16.
			double n = BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(d) + 1) - d;

			this.dblStack.Push(n);
		}

		private void AsinStack()
		{
			double dbl = this.dblStack.Pop();
			this.dblStack.Push(Math.Asin(dbl));
		}

		private void SqrStack()
		{
			double d = this.dblStack.Pop();
			this.dblStack.Push(d * d);
		}

		private void LogNatStack()
		{
			double dbl = this.dblStack.Pop();
			this.dblStack.Push(Math.Log(dbl));
		}

		private void AcosStack()
		{
			double d = this.dblStack.Pop();
			this.dblStack.Push(Math.Acos(d));
		}

		private void CotanStack()
		{
			double dbl = this.dblStack.Pop();
			this.dblStack.Push(1 / Math.Tan(dbl));
		}

		private void CosStack()
		{
			double dbl = this.dblStack.Pop();
			this.dblStack.Push(Math.Cos(dbl));
		}

		private void SinStack()
		{
			double d = this.dblStack.Pop();
			this.dblStack.Push(Math.Sin(d));
		}

		private void LnStack()
		{
			double dbl = this.dblStack.Pop();
			this.dblStack.Push(Math.Log10(dbl));
		}

		private void RangeStack()
		{
			// Written as "lo hi x rng", this gives 1 only when lo < x < hi, with both bounds
			// excluded.
			double d1 = this.dblStack.Pop();
			double d2 = this.dblStack.Pop();
			double d3 = this.dblStack.Pop();
			this.dblStack.Push(Convert.ToDouble((d3 < d1) && (d1 < d2)));
		}

		private void ShiftRightStack()
		{
			int sc = Convert.ToInt32(this.dblStack.Pop());
			long val = Convert.ToInt64(this.dblStack.Pop());
			this.dblStack.Push(Convert.ToDouble(val >> sc));
		}

		private void ShiftLeftStack()
		{
			int sc = Convert.ToInt32(this.dblStack.Pop());
			long val = Convert.ToInt64(this.dblStack.Pop());
			this.dblStack.Push(Convert.ToDouble(val << sc));
		}

		private void BitAndStack()
		{
			long sc = Convert.ToInt64(this.dblStack.Pop());
			long val = Convert.ToInt64(this.dblStack.Pop());
			this.dblStack.Push(Convert.ToDouble(val & sc));
		}

		private void BitOrStack()
		{
			long sc = Convert.ToInt64(this.dblStack.Pop());
			long val = Convert.ToInt64(this.dblStack.Pop());
			this.dblStack.Push(Convert.ToDouble(val | sc));
		}

		private void BitXOrStack()
		{
			long sc = Convert.ToInt64(this.dblStack.Pop());
			long val = Convert.ToInt64(this.dblStack.Pop());
			this.dblStack.Push(Convert.ToDouble(val ^ sc));
		}

		private void BitNotStack()
		{
			long l = Convert.ToInt64(this.dblStack.Pop());
			this.dblStack.Push(Convert.ToDouble(~l));
		}

		private void BitToFloat()
		{
			// pos is a byte offset into the eight bytes of the double below it.
			int pos = Convert.ToInt32(this.dblStack.Pop());
			byte[] val = BitConverter.GetBytes(this.dblStack.Pop());
			this.dblStack.Push(BitConverter.ToSingle(val, pos));
		}

		private void BitToInt()
		{
			int pos = Convert.ToInt32(this.dblStack.Pop());
			byte[] val = BitConverter.GetBytes(this.dblStack.Pop());
			this.dblStack.Push(BitConverter.ToInt32(val, pos));
		}

		private void IncStack()
		{
			double dbl = this.dblStack.Pop();
			dbl++;
			this.dblStack.Push(dbl);
		}

		private void DecStack()
		{
			double dbl = this.dblStack.Pop();
			dbl--;
			this.dblStack.Push(dbl);
		}

		private void EqualStack()
		{
			double d1 = this.dblStack.Pop();
			double d2 = this.dblStack.Pop();
			this.dblStack.Push(Convert.ToDouble(d2 == d1));
		}

		private void NotEqualStack()
		{
			double d1 = this.dblStack.Pop();
			double d2 = this.dblStack.Pop();
			this.dblStack.Push(Convert.ToDouble(d2 != d1));
		}

		private void GTEqualStack()
		{
			double d1 = this.dblStack.Pop();
			double d2 = this.dblStack.Pop();
			this.dblStack.Push(Convert.ToDouble(d2 >= d1));
		}

		private void LTEqualStack()
		{
			double d1 = this.dblStack.Pop();
			double d2 = this.dblStack.Pop();
			this.dblStack.Push(Convert.ToDouble(d2 <= d1));
		}

		private void GreaterStack()
		{
			double d1 = this.dblStack.Pop();
			double d2 = this.dblStack.Pop();
			this.dblStack.Push(Convert.ToDouble(d2 > d1));
		}

		private void LesserStack()
		{
			double d1 = this.dblStack.Pop();
			double d2 = this.dblStack.Pop();
			this.dblStack.Push(Convert.ToDouble(d2 < d1));
		}

		/// <summary>
		///     Invert positive to negative and negative to positive.
		/// </summary>
		private void NegateStack()
		{
			double dbl = this.dblStack.Pop() * -1;
			this.dblStack.Push(dbl);
		}

		// G Command Jump to a label position in the code
		private void GotoLabel(string labelName, Stack<string> tks)
		{
			string testName = ":" + labelName.Substring(1);

			while (tks.Count > 0)
			{
				// keep throwing away tokens until we arrive at a matching label or quitting 
				string tk = tks.Pop();
				if (tk.Equals(testName))
				{
					break;
				}
			}
		}

		private void StoreRegister(string regName)
		{
			int regNo = int.Parse(regName.Substring(1));
			// Stores without popping. Register numbers must be 0 to 49.
			this.registers[regNo] = this.dblStack.Peek();
		}

		private void StoreAnPopRegister(string regName)
		{
			int regNo = int.Parse(regName.Substring(2));
			this.registers[regNo] = this.dblStack.Pop();
		}

		private void LoadRegister(string regName)
		{
			int regNo = int.Parse(regName.Substring(1));
			double dbl = this.registers[regNo];
			this.dblStack.Push(dbl);
		}

		private void VarAssign(string varName)
		{
			// The order of these checks matters, because the names are matched with Contains.
			// assiDualvar consumes up to two numbers and records nothing.
			if (varName.Contains("assiStrvar"))
			{
				string asname = string.Empty;
				if (this.strStack.Count > 0)
				{
					asname = this.strStack.Pop();
				}

				this.assiList.Add(new RPNAssignment(varName, asname));
			}
			else if (varName.Contains("assiDualvar"))
			{
				// discard the two values for this variable
				if (this.dblStack.Count > 0)
				{
					this.dblStack.Pop();
				}

				if (this.dblStack.Count > 0)
				{
					this.dblStack.Pop();
				}
			}
			else if (varName.Contains("assivar"))
			{
				double d = 0;
				if (this.dblStack.Count > 0)
				{
					d = this.dblStack.Pop();
				}

				this.assiList.Add(new RPNAssignment(varName, d));
			}
			else
			{
				if (!this.errorOps.Contains(varName))
				{
					this.errorOps.Add(varName);
				}
			}
		}

		private void PositiveStack()
		{
			double dbl = this.dblStack.Pop();
			if (dbl < 0)
			{
				dbl *= -1;
			}

			this.dblStack.Push(dbl);
		}

		private void AddStack()
		{
			double d1 = this.dblStack.Pop();
			double d2 = 0;

			// With only one operand the missing one counts as 0, so "5 -" gives -5.
			if (this.dblStack.Count > 0)
			{
				d2 = this.dblStack.Pop();
			}

			this.dblStack.Push(d2 + d1);
		}

		private void SubStack()
		{
			double d1 = this.dblStack.Pop();
			double d2 = 0;

			if (this.dblStack.Count > 0)
			{
				d2 = this.dblStack.Pop();
			}
			
			this.dblStack.Push(d2 - d1);
		}

		private void MultStack()
		{
			double d1 = this.dblStack.Pop();
			double d2 = this.dblStack.Pop();
			this.dblStack.Push(d2 * d1);
		}

		private void DivStack()
		{
			double d1 = this.dblStack.Pop();
			double d2 = this.dblStack.Pop();
			// Division by zero pushes 0 instead of infinity.
			if (d1 != 0)
			{
				this.dblStack.Push(d2 / d1);
			}
			else
			{
				this.dblStack.Push(0);
			}
		}

		private void IntDivStack()
		{
			int i1 = Convert.ToInt32(this.dblStack.Pop());
			int i2 = Convert.ToInt32(this.dblStack.Pop());

			if (i1 != 0)
			{
				// Both operands are rounded to integers and the quotient is truncated: "7 2 div"
				// gives 3.
				this.dblStack.Push(Convert.ToDouble(i2 / i1));
			}
			else
			{
				this.dblStack.Push(0);
			}
		}

		private void FloorStack()
		{
			double dbl = this.dblStack.Pop();
			this.dblStack.Push(Math.Floor(dbl));
		}

		private void CeilStack()
		{
			double dbl = this.dblStack.Pop();
			this.dblStack.Push(Math.Ceiling(dbl));
		}

		private void PowStack()
		{
			double d1 = this.dblStack.Pop();
			double d2 = this.dblStack.Pop();
			this.dblStack.Push(Math.Pow(d2, d1));
		}

		private void RandomStack()
		{
			if (this.dblStack.Count > 0)
			{
				int dbl = Convert.ToInt32(this.dblStack.Pop());
				this.dblStack.Push(this.rand.Next(dbl));
			}
		}

		private void LatLonDistance()
		{
			if (this.dblStack.Count >= 4)
			{
				double dbl1 = this.dblStack.Pop();
				double dbl2 = this.dblStack.Pop();
				double dbl3 = this.dblStack.Pop();
				double dbl4 = this.dblStack.Pop();
				// Operands are passed in the order they were pushed. The distance is converted
				// from feet to nautical miles.
				this.dblStack.Push(GeoCalc.distanceFeet(dbl4, dbl3, dbl2, dbl1) / Definitions.NmInFeet);
			}
		}

		private void LatLonBearing()
		{
			if (this.dblStack.Count >= 4)
			{
				double dbl1 = this.dblStack.Pop();
				double dbl2 = this.dblStack.Pop();
				double dbl3 = this.dblStack.Pop();
				double dbl4 = this.dblStack.Pop();
				this.dblStack.Push(GeoCalc.degreeBearing(dbl4, dbl3, dbl2, dbl1));
			}
		}

		/// <summary>
		///     Either A%B where A and B are numbers or %A to truncate the number.
		/// </summary>
		private void ModuloStack()
		{
			// With exactly one value on the stack it is truncated instead: "3.7 %" gives 3.
			if (this.dblStack.Count == 1)
			{
				// only one operand truncate
				double dbl1 = this.dblStack.Pop();
				this.dblStack.Push(Math.Truncate(dbl1));
			}
			else
			{
				// take the modulus of t2 with respect to t1
				double dbl1 = this.dblStack.Pop();
				double dbl2 = this.dblStack.Pop();
				this.dblStack.Push(dbl2 % dbl1);
			}
		}

		/// <summary>
		/// return the max of head of stack with 2nd elem or just the head if there's one on the stack
		/// </summary>
		private void MaxStack()
		{
			double dbl1 = this.dblStack.Pop();

			if (this.dblStack.Count > 0)
			{
				double dbl2 = this.dblStack.Pop();

				if (dbl2 > dbl1)
				{
					this.dblStack.Push(dbl2);
				}
				else
				{
					this.dblStack.Push(dbl1);
				}
			}
			else
			{
				this.dblStack.Push(dbl1);
			}
		}

		/// <summary>
		/// return the min of head of stack with 2nd elem or just the head if there's one on the stack
		/// </summary>
		private void MinStack()
		{
			double dbl1 = this.dblStack.Pop();

			if (this.dblStack.Count > 0)
			{
				double dbl2 = this.dblStack.Pop();

				if (dbl2 < dbl1)
				{
					this.dblStack.Push(dbl2);
				}
				else
				{
					this.dblStack.Push(dbl1);
				}
			}
			else
			{
				this.dblStack.Push(dbl1);
			}
		}

		private void ClearStack()
		{
			this.dblStack.Clear();
		}

		private void DuplicateStack()
		{
			double dbl = this.dblStack.Peek();
			this.dblStack.Push(dbl);
		}

		private void PopAndDiscard()
		{
			this.dblStack.Pop();
		}

		private void HexStack(string tk)
		{
			try
			{
				int n = Convert.ToInt32(tk.Substring(2), 16);
				this.dblStack.Push(Convert.ToDouble(n));
			}
			catch
			{
				this.dblStack.Push(0);
			}
		}

		private void OctalStack(string tk)
		{
			try
			{
				int n = Convert.ToInt32(tk.Substring(1), 8);
				this.dblStack.Push(Convert.ToDouble(n));
			}
			catch
			{
				this.dblStack.Push(0);
			}
		}

		private void ReverseStack()
		{
			double dbl1 = this.dblStack.Pop();
			double dbl2 = this.dblStack.Pop();

			this.dblStack.Push(dbl1);
			this.dblStack.Push(dbl2);
		}

		private void AndStack()
		{
			// a lot like bit and with a truth value    
			double d1 = this.dblStack.Pop();
			double d2 = this.dblStack.Pop();
			this.dblStack.Push(Convert.ToDouble((d1 > 0) && (d2 > 0)));
		}

		private void OrStack()
		{
			// a lot like bit or with a truth value
			double d1 = this.dblStack.Pop();
			double d2 = this.dblStack.Pop();

			this.dblStack.Push(Convert.ToDouble((d1 > 0) || (d2 > 0)));
		}

		private void NotStack()
		{
			// a lot like bitnot
			double d = this.dblStack.Pop();
			this.dblStack.Push(d > 0 ? 0 : 1);
		}

		private void ProcessExist()
		{
			// 1 if the named process is running, otherwise 0
			if (this.strStack.Count > 0)
			{
				if (Definitions.isProcessRunning(this.strStack.Pop()))
				{
					this.dblStack.Push(1);
					return;
				}
			}

			this.dblStack.Push(0);
		}
		
		/// <summary>
		/// a pseudo case statement 
		/// the control var is an index into the list
		/// </summary>
		private void CaseStack()
		{
			// Written as "a b c 3 idx case", index 0 selects the value pushed last. Example: "10
			// 20 30 3 0 case" gives 30. Outcomes are truncated to integers, and an index out of
			// range gives 0.
			double testVar = this.dblStack.Pop();
			int caseCnt = Convert.ToInt32(this.dblStack.Pop());

			if (caseCnt > 0)
			{
				double[] outcomes = new double[caseCnt];

				for (int i = 0; i < caseCnt && this.dblStack.Count > 0; i++)
				{
					outcomes[i] = Convert.ToInt32(this.dblStack.Pop());
				}

				// find the float conversion of test Var
				int caseIndex = Convert.ToInt32(Math.Truncate(testVar));
				if (caseIndex >= 0 && caseIndex < caseCnt)
				{
					this.dblStack.Push(outcomes[caseIndex]);
					return;
				}
			}

			this.dblStack.Push(0);
		}

		private void NonlinearityStack()
		{
			double testVar = this.dblStack.Pop();
			int brkPntCnt = Convert.ToInt32(this.dblStack.Pop());

			if (brkPntCnt > 0)
			{
				double[] outcomes = new double[brkPntCnt];

				for (int i = 0; i < brkPntCnt && this.dblStack.Count > 0; i++)
				{
					outcomes[i] = this.dblStack.Pop();
				}

				// stack order is reversed so flip it
				Array.Reverse(outcomes);

				for (int i = 0; i < brkPntCnt; i++)
				{
					if (testVar <= outcomes[i])
					{
						this.dblStack.Push(i);
						return;
					}
				}

				this.dblStack.Push(brkPntCnt);
			}
			else
			{
				this.dblStack.Push(0);
			}
		}

		private void ChooseStack()
		{
			if (this.dblStack.Count >= 3)
			{
				double d1 = this.dblStack.Pop();
				double d2 = this.dblStack.Pop();
				double d3 = this.dblStack.Pop();

				// Written as "t f cond ?". Only a condition of exactly 1 or 0 chooses; any other
				// condition, or fewer than three values, gives 0.
				if (d1 == 1)
				{
					// choose the if true
					this.dblStack.Push(d3);
					return;
				}
				else if (d1 == 0)
				{
					// choose the if false
					this.dblStack.Push(d2);
					return;
				}
			}

			this.dblStack.Push(0);
		}

		private void Dec2BcdStack()
		{
			uint val = Convert.ToUInt32(this.dblStack.Pop());
			// Each decimal digit becomes a hexadecimal digit: 42 gives 0x42, which is 66.
			this.dblStack.Push(this.HornerScheme(val, 10, 16));
		}

		private uint HornerScheme(uint Num, uint Divider, uint Factor)
		{
			uint remainder = 0;
			uint quotient = 0;
			uint result = 0;

			remainder = Num % Divider;
			quotient = Num / Divider;
			if ((quotient != 0) || (remainder != 0))
			{
				result += (this.HornerScheme(quotient, Divider, Factor) * Factor) + remainder;
			}

			return result;
		}

		private void SaveStringVar(string tk, Stack<string> tks)
		{
			string varStr = tk.Substring(1);

			int endVarToken = varStr.IndexOf("'");

			while (endVarToken < 0 && tks.Count > 0)
			{
				// keep track of the original tokens separated by blanks
				varStr = varStr + " " + tks.Pop();
				endVarToken = varStr.IndexOf("'");
			}

			// Every quote is removed, so 'hello world' pushes "hello world" as a single string.
			varStr = varStr.Replace("'", string.Empty);
			this.strStack.Push(varStr);
		}
	 
		private void AvgInternalStack()
		{
			InternalStack s = this.GetCurrentStack();
			if (s != null)
			{
				if (s is NumericalStack)
				{
					this.dblStack.Push(((NumericalStack)s).avg());
				}
				else
				{
					this.strStack.Push(string.Empty);
				}
			}
		}
	 
		private void SumInternalStack()
		{
			InternalStack s = this.GetCurrentStack();
			if (s != null)
			{
				if (s is NumericalStack)
				{
					this.dblStack.Push(((NumericalStack)s).sum());
				}
				else
				{
					this.strStack.Push(((StringStack)s).sum());
				}
			}
		}

		private void ClearInternalStack()
		{
			InternalStack s = this.GetCurrentStack();
			if (s != null)
			{
				s.clear();
			}
		}

		private void PeekInternalStack()
		{
			InternalStack s = this.GetCurrentStack();
			if (s != null)
			{
				if (s is NumericalStack)
				{
					this.dblStack.Push(((NumericalStack)s).peek());
				}
				else
				{
					this.strStack.Push(((StringStack)s).peek());
				}
			}
		}

		private void PopInternalStack()
		{
			InternalStack s = this.GetCurrentStack();
			if (s != null)
			{
				if (s is NumericalStack)
				{
					this.dblStack.Push(((NumericalStack)s).pop());
				}
				else
				{
					this.strStack.Push(((StringStack)s).pop());
				}
			}
		}

		private void PushInternalStack()
		{
			InternalStack s = this.GetCurrentStack();
			if (s != null)
			{
				if (s is NumericalStack)
				{
					if (this.dblStack.Count > 0)
					{
						((NumericalStack)s).push(this.dblStack.Pop());
					}
				}
		        else if (this.strStack.Count > 0)
				{
					((StringStack)s).push(this.strStack.Pop());
				}
			}
		}

		private void GetInternalStack()
		{
			InternalStack s = this.GetCurrentStack();
			if (s != null)
			{
				if (s is NumericalStack)
				{
					if (this.dblStack.Count > 0)
					{
						this.dblStack.Push(((NumericalStack)s).get(Convert.ToInt32(this.dblStack.Pop())));
					}
				}
		        else if (this.dblStack.Count > 0)
				{
					this.strStack.Push(((StringStack)s).get(Convert.ToInt32(this.dblStack.Pop())));
				}
			}
		}

		private void SetInternalStack()
		{
			InternalStack s = this.GetCurrentStack();
			if (s != null)
			{
				if (s is NumericalStack)
				{
					if (this.dblStack.Count > 1)
					{
						((NumericalStack)s).set(Convert.ToInt32(this.dblStack.Pop()), this.dblStack.Pop());
					}
				}
		        else if (this.strStack.Count > 0 && this.dblStack.Count > 0)
				{
					((StringStack)s).set(Convert.ToInt32(this.dblStack.Pop()), this.strStack.Pop());
				}
			}
		}

		private void CountInternalStack()
		{
			InternalStack s = this.GetCurrentStack();
			if (s != null)
			{
				if (s is NumericalStack)
				{
					this.dblStack.Push(((NumericalStack)s).count());
				}
				else
				{
					this.dblStack.Push(((StringStack)s).count());
				}
			}
		}

		private InternalStack GetCurrentStack()
		{
			if (this.stackStack.Count > 0)
			{
				// Selecting a stack with NUMARR or STRARR lasts for exactly one operation, because
				// the name is popped here.
				string stackName = this.stackStack.Pop();
				if (internalStacks.TryGetValue(stackName, out InternalStack s))
				{
					return s;
				}
			}

			return null;
		}

		private bool ProcessCommand(string farCmd, Stack<string> tks)
		{
			try
			{
				// A colon in the third or fourth character means the token is not a far command.
				// Returning false lets it fall through to the later checks, such as "(>"
				// assignment. Tokens shorter than four characters throw here, and the catch
				// reports them as handled, so nothing else is done with them.
				if ((farCmd[2] == ':') || (farCmd[3] == ':'))
				{
					return false;
				}

				string cmdStr = farCmd;

				// The command may have been split on blanks. Tokens are joined back with single
				// spaces until the parentheses balance, so "(SPEAK:hello" "world)" becomes one
				// command.
				int pln = this.GetPareLevel(cmdStr);
				while (tks.Count > 0 && pln != 0)
				{
					string tok = tks.Pop();
					cmdStr = cmdStr + " " + tok;
					pln += this.GetPareLevel(tok);
				}

				if (cmdStr.StartsWith("(NUMARR:"))
				{
					// The trailing ")" is stripped before splitting, so "(NUMARR:name:10)" gives
					// three parts: "(NUMARR", "name" and "10". A stack that already exists keeps
					// its first capacity, and the name is still selected for the next stack
					// operation.
					string[] tokens = cmdStr.Substring(0, cmdStr.Length - 1).Split(':');
					if (tokens.Length == 3)
					{
						try
						{
							if (!internalStacks.ContainsKey(tokens[1]))
							{
								// create the named stack
								NumericalStack nStack = new NumericalStack();
								nStack.capacity = int.Parse(tokens[2]);
								internalStacks.Add(tokens[1], nStack);
							}

							// select the stack
							this.stackStack.Push(tokens[1]);
						}
						catch
						{
							// bad integer format 
						}
					}

					return true;
				}
				
				if (cmdStr.StartsWith("(STRARR:"))
				{
					string[] tokens = cmdStr.Substring(0, cmdStr.Length - 1).Split(':');
					if (tokens.Length == 3)
					{
						try
						{
							if (!internalStacks.ContainsKey(tokens[1]))
							{
								// create the named stack
								StringStack sStack = new StringStack();
								sStack.capacity = int.Parse(tokens[2]);
								internalStacks.Add(tokens[1], sStack);
							}

							// select the stack
							this.stackStack.Push(tokens[1]);
						}
						catch
						{
							// bad integer format 
						}
					}

					return true;
				}

				if (cmdStr.Contains("(ONESHOT)"))
				{
					this.assiList.Add(new RPNAssignment(cmdStr));
						return true;
				}

				if (cmdStr.StartsWith("(EXEC:") || cmdStr.StartsWith("(EXECBAT:"))
				{
					// replace parameter markers with popped float values
					if (cmdStr.Contains("%"))
					{
						Stack<string> revOrder = new Stack<string>();
						// Numeric markers are filled from %1 upward and stop at the first marker
						// that is absent or when the stack runs dry. The top of the stack is
						// popped first but lands in the highest marker, so "5 7 (EXEC:x %1 %2)"
						// becomes "(EXEC:x 5 7)".
						for (int i = 1; i <= 9; i++)
						{
							if (cmdStr.Contains("%" + i.ToString()) && this.dblStack.Count > 0)
							{
								// save the stack of tokens
								revOrder.Push(this.dblStack.Pop().ToString(CultureInfo.InvariantCulture));
							}
							else
							{
								break;
							}
						}

						// reinsert them back in normal order
						int noParms = revOrder.Count;
						for (int i = 1; i <= noParms; i++)
						{
							cmdStr = cmdStr.Replace("%" + i.ToString(), revOrder.Pop());
						}

						// replace parameter markers with popped string values
						revOrder.Clear();
						// String markers %s1..%s9 follow the same rule against the string stack:
						// the deepest popped string goes to %s1.
						for (int i = 1; i <= 9; i++)
						{
							if (cmdStr.Contains("%s" + i.ToString()) && this.strStack.Count > 0)
							{
								// save the stack of tokens
								revOrder.Push(this.strStack.Pop());
							}
							else
							{
								break;
							}
						}

						// reinsert them back in normal order
						noParms = revOrder.Count;
						for (int i = 1; i <= noParms; i++)
						{
							cmdStr = cmdStr.Replace("%s" + i.ToString(), revOrder.Pop());
						}
					}

					this.assiList.Add(new RPNAssignment(cmdStr));
					return true;
				}

				if (cmdStr.StartsWith("(SPEAK:"))
				{
					// replace parameter markers with popped float values
					if (cmdStr.Contains("%"))
					{
						Stack<string> revOrder = new Stack<string>();
						for (int i = 1; i <= 9; i++)
						{
							if (cmdStr.Contains("%" + i.ToString()) && this.dblStack.Count > 0)
							{
								// save the stack of tokens
								revOrder.Push(this.dblStack.Pop().ToString(CultureInfo.InvariantCulture));
							}
							else
							{
								break;
							}
						}

						// reinsert them back in normal order
						int noParms = revOrder.Count;
						for (int i = 1; i <= noParms; i++)
						{
							cmdStr = cmdStr.Replace("%" + i.ToString(), revOrder.Pop());
						}

						Dictionary<string, string> parmList = new Dictionary<string, string>();

						// replace parameter markers with popped string values possibly forced to upper or lowercase 
						for (int i = 9; i >= 1; i--)
						{
							if (this.strStack.Count > 0)
							{
								if (cmdStr.Contains("%s" + i.ToString() + "u"))
								{
									parmList.Add("%s" + i.ToString() + "u", this.strStack.Pop());
								}
								else if (cmdStr.Contains("%s" + i.ToString() + "l"))
								{
									parmList.Add("%s" + i.ToString() + "l", this.strStack.Pop());
								}
								else if (cmdStr.Contains("%s" + i.ToString() + "s"))
								{
									parmList.Add("%s" + i.ToString() + "s", this.strStack.Pop());
								}
								else if (cmdStr.Contains("%s" + i.ToString()))
								{
									parmList.Add("%s" + i.ToString(), this.strStack.Pop());
								}
							}
						}

						foreach (string key in parmList.Keys)
						{
							if (key.EndsWith("u"))
						  {
							  cmdStr = cmdStr.Replace(key, parmList[key].ToUpper());
						  }
							else if (key.EndsWith("l"))
							{
								cmdStr = cmdStr.Replace(key, parmList[key].ToLower());
							}
							else if (key.EndsWith("s"))
							{
								// insert spellings
								cmdStr = cmdStr.Replace(key, this.Spell(parmList[key].ToLower()));
							}
							else
							{
								cmdStr = cmdStr.Replace(key, parmList[key]);
							}
						}
					}

					this.assiList.Add(new RPNAssignment(cmdStr));
					return true;
				}

				// Any other command is collected only when it begins with one of the known
				// simulator command prefixes. Otherwise false is returned and the token goes on to
				// the other checks.
				foreach (string aaoCmd in AaoCmdList.AaoCommands)
				{
					if (cmdStr.StartsWith(aaoCmd))
					{
						this.assiList.Add(new RPNAssignment(cmdStr));
						return true;
					}
				}
			}
			catch
			{
				return true;
			}

			return false;
		}

	  private string Spell(string source)
		{
			string spell = string.Empty;

			for (int i = 0; i < source.Length; i++)
			{
				// Characters not listed, including "/" and blanks, produce nothing. Each word is
				// followed by a space.
				switch (source.ToLower()[i])
				{
					case 'a':
						spell += "alpha ";
						break;
					case '/':
						break;
					case 'b':
						spell += "bravo ";
						break;
					case 'c':
						spell += "charlie ";
						break;
					case 'd':
						spell += "delta ";
						break;
					case 'e':
						spell += "echo ";
						break;
					case 'f':
						spell += "foxtrot ";
						break;
					case 'g':
						spell += "golf ";
						break;
					case 'h':
						spell += "hotel ";
						break;
					case 'i':
						spell += "india ";
						break;
					case 'j':
						spell += "juliet ";
						break;
					case 'k':
						spell += "kilo ";
						break;
					case 'l':
						spell += "lima ";
						break;
					case 'm':
						spell += "mike ";
						break;
					case 'n':
						spell += "november ";
						break;
					case 'o':
						spell += "oscar ";
						break;
					case 'p':
						spell += "papa ";
						break;
					case 'q':
						spell += "quebec ";
						break;
					case 'r':
						spell += "romeo ";
						break;
					case 's':
						spell += "sierra ";
						break;
					case 't':
						spell += "tango ";
						break;
					case 'u':
						spell += "uniform ";
						break;
					case 'v':
						spell += "victor ";
						break;
					case 'w':
						spell += "whiskey ";
						break;
					case 'x':
						spell += "xray ";
						break;
					case 'y':
						spell += "yankee ";
						break;
					case 'z':
						spell += "zulu ";
						break;
					case '0':
						spell += "zero ";
						break;
					case '.':
						spell += "decimal ";
						break;
					case '1':
						spell += "one ";
						break;
					case '2':
						spell += "two ";
						break;
					case '3':
						spell += "three ";
						break;
					case '4':
						spell += "four ";
						break;
					case '5':
						spell += "five ";
						break;
					case '6':
						spell += "six ";
						break;
					case '7':
						spell += "seven ";
						break;
					case '8':
						spell += "eight ";
						break;
					case '9':
						spell += "niner ";
						break;
				}
			}

			return spell;
		}

		private int GetPareLevel(string check)
		{
			int nl = 0;

			for (int i = 0; i < check.Length; i++)
			{
				if (check[i] == '(')
				{
					nl++;
				}
				else if (check[i] == ')')
				{
					nl--;
				}
			}

			return nl;
		}

		private string EvalDisplayString(string dispStr)
		{
			// if it doesn't work return what we were sent
			string strResult = string.Empty;
			try
			{
				int lastTokeni = 0;

				string workingStr = dispStr;
				int endExpr = workingStr.IndexOf("%");
				while (endExpr >= 0)
				{
					// copy through intervening chars to the local string
					if (endExpr > lastTokeni)
					{
						strResult += workingStr.Substring(lastTokeni, endExpr - lastTokeni);
					}

					int fmtFirstExpr = workingStr.IndexOf("%", endExpr + 1);
					// A "%" not followed by "!" or "{" is a modulo inside the expression, so the
					// search moves to the next "%". Only one such skip is made.
					if (workingStr.Length > fmtFirstExpr && workingStr[fmtFirstExpr + 1] != '!' && workingStr[fmtFirstExpr + 1] != '{')
					{
						fmtFirstExpr = workingStr.IndexOf("%", fmtFirstExpr + 1);
					}

					if (fmtFirstExpr > endExpr)
					{
						// distingush  expression % from formatting %
						string innerRPN = workingStr.Substring(endExpr + 1, fmtFirstExpr - endExpr - 1);
						string formatStr = workingStr.Substring(fmtFirstExpr + 1);

						if (formatStr.StartsWith("!"))
						{
							// find the close of the format definition 
							int closeformat = formatStr.IndexOf("!", 1);
							string fmtStr = formatStr.Substring(1, closeformat - 1);

							// adjust the end of substr pointer for the length of the format string 
							fmtFirstExpr += fmtStr.Length + 2;
							if (fmtStr.EndsWith("s"))
							{
								string parseStr = this.InnerStringParse(innerRPN);
								string len = fmtStr.Substring(0, fmtStr.Length - 1);

								if (len.Length > 0)
								{
									try
									{
										// pad string content to the len spec 
										int strPadLen = int.Parse(len);
										// Strings are padded on the left to the width, so "8s"
										// right-aligns the text in eight characters. A width that
										// fails to parse leaves the string unpadded.
										while (parseStr.Length < strPadLen)
										{
											parseStr = " " + parseStr;
										}
									}
									catch
									{
									}
								}

								strResult += parseStr;
							}
							else
							{
								double dblVal = this.InnerParse(innerRPN);
								if (fmtStr.EndsWith("f"))
								{
									// get the number format 
									string numFmt = fmtStr.Substring(0, fmtStr.Length - 1);
									// Example: "05.2f" means zero-filled, width 5, two decimals,
									// and builds "{0,5:00000.00}". Without the leading zero,
									// "5.2f" builds "{0,5:###.00}". A different leading character,
									// such as a blank in " 5.2f", is dropped first.
									if (numFmt.Length >= 2 && numFmt[0] == '0' && numFmt[1] != '.')
									{
										// drop the leading zero marker and zero fill to the width
										numFmt = numFmt.Substring(1);
										string[] numParms = numFmt.Split('.');

										if (numParms.Length == 2)
										{
											// add leading zeroes
											string longerStr = "{0," + numParms[0] + ":";
											for (int i = 0; i < int.Parse(numParms[0]); i++)
											{
												longerStr += "0";
											}

											longerStr += ".";
											for (int i = 0; i < int.Parse(numParms[1]); i++)
											{
												longerStr += "0";
											}

											longerStr += "}";
											strResult += string.Format(this.numberFormat, longerStr, dblVal);
										}
									}
									else
									{
										if (numFmt.Length > 0 && !char.IsDigit(numFmt[0]) && numFmt[0] != '.')
										{
											// just strip of the format leading char
											numFmt = numFmt.Substring(1);
										}

										string[] numParms = numFmt.Split('.');
										if (numParms.Length == 2)
										{
											// add leading zeroes
											string longerStr = (numParms[0].Length > 0 ? "{0," + numParms[0] : "{0") + ":###.";
											for (int i = 0; i < int.Parse(numParms[1]); i++)
											{
												longerStr += "0";
											}

											longerStr += "}";

											strResult += string.Format(this.numberFormat, longerStr, dblVal);
										}
									}
								}
								else if (fmtStr.EndsWith("d"))
								{
									// integers need to be space or zero filled to the display width
									string numFmt = fmtStr.Substring(0, fmtStr.Length - 1);
									string fillChar = string.Empty;
									int minWidth = 0;

									try
									{
										// A leading "+" adds a plus sign only for values above
										// zero; zero gets no sign. Example: "+03d" with 7 gives
										// "+007", and with -7 gives "-007", because the minus is
										// written before the fill.
										if (numFmt.StartsWith("+"))
										{
											// always include the number sign to line up numbers
											if (dblVal > 0)
											{
												strResult += "+";
											}

											// remove this and continue parsing
											numFmt = numFmt.Substring(1);
										}

										if (numFmt.StartsWith("0"))
										{
											// look for a width modulator
											fillChar = "0";
											minWidth = int.Parse(numFmt.Substring(1));
										}
										else if (numFmt.StartsWith(" "))
										{
											// look for a width modulator
											minWidth = int.Parse(numFmt.Substring(1));
											fillChar = " ";
										}
									}
									catch
									{
									}

									// get the string and strip off minus sign
									string numStr = Convert.ToInt32(dblVal).ToString("D", this.numberFormat);
									if (numStr.StartsWith("-"))
									{
										strResult += "-";
										numStr = numStr.Substring(1);
									}

									while (numStr.Length < minWidth)
									{
										numStr = fillChar + numStr;
									}

									strResult += numStr;
								}
							}
						}
						else if (formatStr.StartsWith("{if}"))
						{
							// conditional strings can have internal display strings 
							double dblVal = this.InnerParse(innerRPN);

							int terminalAt = formatStr.IndexOf("{end}", 1);
							int elseAt = formatStr.IndexOf("{else}", 1);
							// The offsets 4, 6 and 5 are the lengths of "{if}", "{else}" and
							// "{end}". The test value must equal exactly 1 to pick the first
							// branch; any other value, including 2, picks the else part or
							// produces nothing.
							string ifthenels = formatStr.Substring(0, terminalAt + 5);

							// adjust the close of format expr scan for the tokens 
							fmtFirstExpr += ifthenels.Length;
							if (elseAt > 0 && elseAt < terminalAt)
							{
								// include left hand side eval 
								if (dblVal == 1)
								{
									strResult += this.EvalDisplayString(formatStr.Substring(4, elseAt - 4));
								}
								else
								{
									strResult += this.EvalDisplayString(formatStr.Substring(elseAt + 6, terminalAt - elseAt - 6));
								}
							}
							else
							{
								// without matching $else the test value will decide or nothing
								if (dblVal == 1)
								{
									strResult += this.EvalDisplayString(formatStr.Substring(4, terminalAt - 4));
								}
							}
						}
					}

					if (fmtFirstExpr < 0)
					{
						// no further % options
						endExpr = -1;
					}
					else
					{
						// update the result string with the new data and find the next endExpr
						lastTokeni = fmtFirstExpr + 1;
						endExpr = workingStr.IndexOf("%", fmtFirstExpr + 1);
					}
				}

				// add last of expression as string literal
				if (lastTokeni < workingStr.Length)
				{
					strResult += workingStr.Substring(lastTokeni);
				}

				// all or it fails and we just return the origin format string 
				if (strResult.Length == 0)
				{
					return dispStr;
				}
			}
			catch
			{
				strResult = "ERR";
			}

			return strResult;
		}
	}
}
