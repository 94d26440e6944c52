/*
 * Builds and holds one shared catalogue of Reverse Polish notation operator tokens, each stored as
 * a FlightSimEvent that carries a category label, the token text and a help text. The Instance
 * property creates the object on first use. The private constructor calls Reset, which clears both
 * public lists, appends every entry and ends by calling SortLists. SortLists sorts the flat list
 * and rebuilds the category list from it, so the two lists agree only while every change to rpnOps
 * is followed by SortLists. IsEvent looks up a token in the flat list, ignoring case and comparing
 * the whole token.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using TormeLia.SimConnectDefinitions;
using System.Collections;
using Newtonsoft.Json;
using System.Reflection.Emit;
using TormeLia.Scripting;

namespace TormeLia.Scripting {
	/// <summary>
	/// Static list of all Rpn operators.
	/// </summary>
	public class RpnOpsList {

		/// <summary>
		/// Backing field for Instance. It stays null until Instance is first read, so no catalogue
		/// is built if the property is never used.
		/// </summary>
		private static RpnOpsList instance;

		/// <summary>
		/// Singleton object.
		/// </summary>
		public static RpnOpsList Instance {
			get {
				// The first read constructs the object, whose constructor fills both lists. Every
				// later read returns that same object, so changes made to its public lists are
				// seen by all callers.
				if (instance == null) { instance = new RpnOpsList(); }
				return instance;
			}
		}


		/// <summary>
		/// List containing all operators.
		/// </summary>
		public List<FlightSimEvent> rpnOps = new List<FlightSimEvent>();

		/// <summary>
		/// List containing all operators grouped into categories for ListView contents.
		/// </summary>
		public List<FlightSimEventGroup> groupedEvents = new List<FlightSimEventGroup>();

		/// <summary>
		/// Private, so Instance is the only way to obtain the catalogue. Because Reset runs here,
		/// the lists are already filled and grouped when Instance first returns.
		/// </summary>
		private RpnOpsList () {
			Reset();
		}

		/// <summary>
		/// Reset generates a fresh new list of Reverse Polish notation operators.
		/// </summary>
		public void Reset () {

			// Both lists are cleared before refilling. Calling Reset again on the shared instance
			// therefore replaces any entries other code added or removed, instead of appending
			// duplicates.
			rpnOps.Clear();
			groupedEvents.Clear();

			/** Common operators  **/
			rpnOps.Add(new FlightSimEvent("Common Operators ", "+", "addition"));
			// The first argument is the category label, the second the token and the third the
			// help text. This help text fixes operand order: with A B on the stack, A is the left
			// operand, so 10 4 - reads as 10 - 4 = 6.
			rpnOps.Add(new FlightSimEvent("Common Operators ", "-", "subtraction. If the stack contains A B -, then the calculation is A - B."));
			rpnOps.Add(new FlightSimEvent("Common Operators ", "/", "division. If the stack contains A B /, then the calculation is A / B."));
			rpnOps.Add(new FlightSimEvent("Common Operators ", "*", "multiplication"));
			rpnOps.Add(new FlightSimEvent("Common Operators ", "%", "taking modulo"));
			rpnOps.Add(new FlightSimEvent("Common Operators ", "++", "increment"));
			rpnOps.Add(new FlightSimEvent("Common Operators ", "--", "decrement"));
			rpnOps.Add(new FlightSimEvent("Common Operators ", "/-/", "negates a number"));
			// An empty help text still registers the token, so IsEvent("neg") returns true even
			// though the entry shows no description.
			rpnOps.Add(new FlightSimEvent("Common Operators ", "neg", ""));
			/** comparison operators **/
			rpnOps.Add(new FlightSimEvent("Comparison Operators ", "==", "true if equal"));
			rpnOps.Add(new FlightSimEvent("Comparison Operators ", "!=", "true if not equal"));
			rpnOps.Add(new FlightSimEvent("Comparison Operators ", ">", "true if greater than"));
			rpnOps.Add(new FlightSimEvent("Comparison Operators ", "<", "true if less"));
			rpnOps.Add(new FlightSimEvent("Comparison Operators ", ">=", "true greater than or equal"));
			rpnOps.Add(new FlightSimEvent("Comparison Operators ", "<=", "true if less than or equal"));
			// Category labels carry a trailing space. SortLists matches labels exactly, so a new
			// entry labelled "Comparison Operators" without the space would land in a separate
			// group.
			rpnOps.Add(new FlightSimEvent("Comparison Operators ", "?", "The third operand determines whether the first (True) or second (False) is selected."));
			/** bit operators **/
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "&", "bitwise AND"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "|", "bitwise OR"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "^", "bitwise XOR"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "~", "bitwise NOT"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", ">>", "shift right operand number of bits"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "<<", "shift left operand number of\u00A0bits"));

			// These s-suffixed tokens are separate entries from the numeric bit operators above,
			// and IsEvent treats "&s" and "&" as unrelated strings.
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "&s", "bitwise AND on two strings in hex notation"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "|s", "bitwise OR on two strings in hex notation"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "^s", "bitwise XOR on two strings in hex notation"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "~s", "bitwise NOT on a string in hex notation"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", ">s", "shift right on a string in hex notation"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "<s", "shift left on a string in hex notation"));
			// Per the help text, the three operands are read as bit index a, byte index b and hex
			// string c.
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "setbits", "3 operands, set bit a in byte b of string in hex notation c to 1"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "clrbits", "3 operands, set bit a in byte b of string in hex notation c to 0"));

			// Word and symbol forms such as "!" and "not" are two distinct entries, so both appear
			// in the grouped view and both satisfy IsEvent.
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "!", "not"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "not", "not"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "&&", "and"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "and", "and"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "||", "or"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "or", "or"));
			// The help text names A as the double being converted and B as the byte offset.
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "bytof", "bit-wise conversion of double A to float starting at byte offset B"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "bytoi", "bit-wise conversion of double A to 32bit int starting at byte offset B"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "setbit", "3 operands, set bit a in byte b of value c to 1"));
			rpnOps.Add(new FlightSimEvent("Bit Operators ", "clrbit", "3 operands, set bit a in byte b of value c to 0"));
			/** numerical operators **/
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "abs", "Absolute value"));
			// int and flr are separate entries. flr has an empty help text but IsEvent still
			// recognises it.
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "int", "Calculates nearest integer number which is less than the source number"));
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "flr", ""));
			// Per the help text, rng takes three operands, and the third is the value tested
			// against the range formed by the first two.
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "rng", "Range; returns True if the third operand lies between values one and two."));

			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "cos", "Cosine (input in radians)"));
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "lg", "Logarithm to base 10"));
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "min", "Minimum"));
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "sin", "Sine (input in radians)"));
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "acos", "Arc cosine (returns radians)"));
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "ctg", "cotangent (input in radians)"));
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "ln", "Natural logarithm"));
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "sqr", "Square"));

			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "asin", "arc sine"));
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "eps", "Floating-point relative accuracy"));
			// Operand order per the help text: 8 2 log reads as the logarithm of 8 to base 2,
			// giving 3.
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "log", "Logarithm of operand one, to the base of operand two."));
			// Per its help text, pi takes no operand and pushes a constant.
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "pi", "Pi = 3.14159; puts pi on the stack"));
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "sqrt", "Square root"));	 
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "atg2", "arc tangent with two inputs (input in radians)"));
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "exp", "Exponent; e to the power of the operand"));
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "max", "Maximum"));
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "pow", "Power of;\u00A0the first value to the power of the second"));


			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "tg", "Tangent (input in radians)"));
			rpnOps.Add(new FlightSimEvent("Numerical Operators ", "atg", "arc tangent with one input"));
			/** special operators **/
			rpnOps.Add(new FlightSimEvent("Special Operators ", "rnd", "Creates a random integer value"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "div", "Divides integers; its result is always an integer"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "ceil", "Calculates nearest integer number which is bigger than the source"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "near", "Calculates the nearest integer number, rounding .5 up."));

			// The help text for dnor gives the result range 0 to 360. d360 and rdeg below have
			// empty help text but are still recognised tokens.
			rpnOps.Add(new FlightSimEvent("Special Operators ", "dnor", "Normalizes an angle expressed in degrees. The result is a value between 0 and 360."));	
			rpnOps.Add(new FlightSimEvent("Special Operators ", "d360", ""));

			rpnOps.Add(new FlightSimEvent("Special Operators ", "rdeg", ""));	
			rpnOps.Add(new FlightSimEvent("Special Operators ", "rddg", "Converts radians to degrees"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "dgrd", "Converts degrees to radians"));

			rpnOps.Add(new FlightSimEvent("Special Operators ", "rnor", "Normalizes an angle expressed in radians, the result of this operation is between 0 and 2 pi"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "ddiff", "Calculates the angular difference between two headings (in degrees)"));
			
			rpnOps.Add(new FlightSimEvent("Special Operators ", "lldist", "Distance between to points Lat/Lon"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "llbrg", "Bearing from one Lat/Lon to another"));

			rpnOps.Add(new FlightSimEvent("Special Operators ", "dec2b16", "Converts decimal to BCD16 encoding (frequencies!)"));

			// The token includes the opening brace, so IsEvent("if{") is true while IsEvent("if")
			// is false. The help text warns that no space may appear between them.
			rpnOps.Add(new FlightSimEvent("Special Operators ", "if{", "If statement, note there is no space between the if and the {"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "els{", "Else statement, note there is no space between the els and the {"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "rndsel{", "Random select from a list of K Events or AAO cmds in the parenthesis"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "quit", "The quit statement allows expression evaluation to stop completely, and avoid the use of nesting if{ statements."));

			// Only the 0 form of numbered tokens such as g0 is listed. IsEvent compares whole
			// strings, so "g0" matches and "g12" does not, although the help text gives a label
			// range of 0-99.
			rpnOps.Add(new FlightSimEvent("Special Operators ", "g0", "Goto label. Execution will jump to the specified label. Labels are set by entering a colon followed by the label number.  (0-99)"));
			// For case and nonlin, the help text puts the value count second to last and the
			// evaluated value last. seq below puts the count after the evaluated value, so the
			// operand order differs per operator.
			rpnOps.Add(new FlightSimEvent("Special Operators ", "case", "Case statement. [list of return values] [number of values] [eval value] case"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "nonlin", "nonlinear selection. [list of values to compare] [number of values] [eval value] nonlin"));

			// seq and iseq share the category and layout style of case but take their count as the
			// final operand, per their help text.
			rpnOps.Add(new FlightSimEvent("Special Operators ", "seq", "Pick the value next in line from the list. [list of return values] [eval value] [number of values] seq"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "iseq", "Pick the value and position next in line from the list, starting at a specific index. [list of values to compare] [eval value] [startindex] [number of values] iseq"));
		
			// This token is a display template with braces and spaces, "iterate{   }", so an exact
			// IsEvent lookup for "iterate{" returns false.
			rpnOps.Add(new FlightSimEvent("Special Operators ", "iterate{   }", "execute loop. [number of iterations] iterate{ rpncode }"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "procexist", "Check if a process is running, returns 0/1. 'processname' running"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "filexist", "Check if a file exists on your computer"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "direxist", "Check if a folder exists on your computer"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "unixts", "Return the formatted value of a UNIX timestamp (number of seconds since 01.01.1970)"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "unixtsms", "Return the formatted value of a UNIX timestamp (number of milliseconds since 01.01.1970)"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "lvar", "Return the value of a named lvar. Works for numerical and String alike. Usage: '(L:mylvar)' lvar"));
			rpnOps.Add(new FlightSimEvent("Special Operators ", "time", "Current system timestamp in milliseconds"));


			rpnOps.Add(new FlightSimEvent("Special Operators ", "ar429", "Convert from ARINC429 word value"));
			/** mouse operators **/
			rpnOps.Add(new FlightSimEvent("Mouse Operators ", "mousex", "Get the horizontal position of the mouse cursor"));
			rpnOps.Add(new FlightSimEvent("Mouse Operators ", "mousey", "Get the vertical position of the mouse cursor"));
			rpnOps.Add(new FlightSimEvent("Mouse Operators ", "mousecmp", "Check if mouse position is in the rectangle x width y height"));
			/** string operators **/
			rpnOps.Add(new FlightSimEvent("String Operators ", "'...'", "Quotes for a string literal in the script"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "lc", "Converts a string to lower case"));
			// One entry holds both names as "uc, cap". IsEvent("uc") and IsEvent("cap") return
			// false; only the full text "uc, cap" matches.
			rpnOps.Add(new FlightSimEvent("String Operators ", "uc, cap", "Converts a string to upper case"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "chr", "Converts a number to a symbol"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "ord", "Converts a symbol to an integer"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "scat", "Concatenates strings"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "scmp", "Compares strings, case sensitive"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "scmi", "Compares strings, ignoring case"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "sstr", "Finds a substring"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "ssub", "Extracts a substring"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "substr", "Extracts a substring at position a and length b"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "symb", "Extracts a single character"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "srep", "Replace parts of a string"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "stod", "Convert string to floating point number"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "hex2dec", "Convert hex string to number"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "slen", "Return the length of a string"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "shex", "Encode an ASCII string into a hexadecimal array"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "nhex", "Encode a numerical value into a hexadecimal array using one byte for each digit"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "scon", "Returns 1 if the first string is part of the second"));
			// Per the help text, index 1 on 'ABC DEF GHI' split by ' ' yields DEF because indexing
			// starts at 0, and -1 pushes every piece.
			rpnOps.Add(new FlightSimEvent("String Operators ", "ssplit", "'ABC DEF GHI' ' ' 1 ssplit: Split a string by a substring and return the element at index x (DEF). An index of -1 writes all results to the string stack as single values"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "asplit", "'ABC DEF GHI' ' ' 'mystrarr' asplit: Split a string by a substring and save all the results in the STRARR mystrarr"));
			// These two entries show format templates. They sit in the string category but
			// describe number-to-string formatting.
			rpnOps.Add(new FlightSimEvent("String Operators ", "% rpncode %!02d!", "Convert number to integer string"));
			rpnOps.Add(new FlightSimEvent("String Operators ", "% rpncode %!02.4f!", "Convert number to floating point string"));
			/** stack operators **/
			rpnOps.Add(new FlightSimEvent("Stack Operators ", "c", "Clears the stack"));
			rpnOps.Add(new FlightSimEvent("Stack Operators ", "d", "Duplicates the value that is on the top of the stack"));
			rpnOps.Add(new FlightSimEvent("Stack Operators ", "p", "Pops and discards the top value on the stack"));
			rpnOps.Add(new FlightSimEvent("Stack Operators ", "r", "Reverses the top and second values on the stack"));
			rpnOps.Add(new FlightSimEvent("Stack Operators ", "cs", "Clears the string stack"));
			rpnOps.Add(new FlightSimEvent("Stack Operators ", "ds", "Duplicates the value that is on the top of the string stack"));
			rpnOps.Add(new FlightSimEvent("Stack Operators ", "ps", "Pops and discards the top value on the string stack"));
			rpnOps.Add(new FlightSimEvent("Stack Operators ", "rs", "Reverses the top and second values on the string stack"));

			// These entries form the "Register Operators " group, created when SortLists first
			// meets one of them. s0, l0 and sp0 use internal registers, and the g-prefixed forms
			// below use global ones.
			rpnOps.Add(new FlightSimEvent("Register Operators ", "s0", "Stores the top value in an internal register, but does not pop it from the stack (0-99)"));
			rpnOps.Add(new FlightSimEvent("Register Operators ", "l0", "Loads a value from a register to the top of the stack (0-99)"));
			rpnOps.Add(new FlightSimEvent("Register Operators ", "sp0", "Stores the top value and pops it from the stack (0-99)"));

			/** string registers **/
			rpnOps.Add(new FlightSimEvent("Register Operators ", "ss0", "Stores the top string value in an internal register, but does not pop it from the string stack (0-99)"));
			rpnOps.Add(new FlightSimEvent("Register Operators ", "sl0", "Loads a string value from a register to the top of the string stack (0-99)"));
			rpnOps.Add(new FlightSimEvent("Register Operators ", "ssp0", "Stores the top string value and pops it from the string stack (0-99)"));

			/** global registers  **/
			rpnOps.Add(new FlightSimEvent("Register Operators ", "gs0", "Stores the top value in a global register, but does not pop it from the stack (0-99)"));
			rpnOps.Add(new FlightSimEvent("Register Operators ", "gl0", "Loads a value from a global register to the top of the stack (0-99)"));
			rpnOps.Add(new FlightSimEvent("Register Operators ", "gsp0", "Stores the top value and pops it from the stack (0-99)"));

			/** global string registers **/
			rpnOps.Add(new FlightSimEvent("Register Operators ", "gss0", "Stores the top string value in a global register, but does not pop it from the string stack (0-99)"));
			rpnOps.Add(new FlightSimEvent("Register Operators ", "gsl0", "Loads a string value from a global register to the top of the string stack (0-99)"));
			rpnOps.Add(new FlightSimEvent("Register Operators ", "gssp0", "Stores the top string value and pops it from the string stack (0-99)"));

			// The help text examples name arrays as (NUMARR:...) or (STRARR:...). The mset to
			// mexist entries work on (HASHMAP:...) and still share the "Array Operators " group.
			rpnOps.Add(new FlightSimEvent("Array Operators ", "push", "Add a value to the end of the array. 12.5 (NUMARR:myarr:4) push"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "pop", "Remove the last value of the array and put it on the current processing stack. (NUMARR:myarr:4) pop"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "peek", "Read the last value of the array without removing it and put it on the current processing stack. (NUMARR:myarr:4) peek"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "clear", "Delete all variables in the array. (STRARR:myarr:4) clear"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "get", "Get the value at a specific index of the array if it exists, index goes from 0 to the current number of values. (NUMARR:myarr:4) 2 get"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "set", "Replace the value at specific position of the array, index goes from 0 to the capacity. 12.5 (NUMARR:myarr:4) 2 set"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "sum", "Return the sum of all values (numerical) or a concatenated string of all values (string). (NUMARR:myarr:4) sum"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "tocsv", "Return a concatenated string of all values separated by a character of your choice. '|' (STRARR:myarr) tocsv"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "avg", "Return the average of all values (numerical arrays only). (NUMARR:myarr:4) avg"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "count", "Return the number of values in the array. (NUMARR:myarr:4) count"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "cnt", "Check if an array contains a value and return the index. With STRARRs, parts of strings will be matched too."));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "next", "Returns the next value in an array. (STRARR:myarr) next (>L:currentvalue)"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "rset", "Resets the index of the current value to 0 (for next).(STRARR:myarr:4) rset"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "revs", "Reverse the array.(STRARR:myarr:4) revs"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "sora", "Sort the array ascending.(STRARR:myarr:4) sora"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "sord", "Sort the array descending.(STRARR:myarr:4) sord"));
			// Per the help text, the value comes first, then the key, then the map.
			rpnOps.Add(new FlightSimEvent("Array Operators ", "mset", "Add a key/value pair to a HashMap. 'value' 'key' (HASHMAP:mymap) mset"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "mget", "Get the value for a key from a HashMap. 'key' (HASHMAP:mymap) mget"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "mrem", "Remove a key/value pair from a HashMap. 'key' (HASHMAP:mymap) mrem"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "mclr", "Delete all entries from a HashMap. (HASHMAP:mymap) mclr"));
			rpnOps.Add(new FlightSimEvent("Array Operators ", "mexist", "Check if a key exists in a HashMap, return 0/1. 'key' (HASHMAP:mymap) mexist"));

			// Sorting and grouping run only after every entry is added, so groupedEvents is built
			// from the complete list in one pass.
			SortLists();
		}


		/// <summary>
		/// Sort the list alphabetically, construct the grouped list.
		/// </summary>
		public void SortLists () {
			
			// List.Sort with no comparer needs FlightSimEvent to implement IComparable. The order
			// therefore comes from that comparison, not from the order of the Add calls in Reset,
			// and because the sort is unstable, entries that compare equal may change places.
			rpnOps.Sort();

			// Clearing first makes SortLists repeatable. Calling it after editing rpnOps rebuilds
			// the groups from scratch instead of adding each entry a second time.
			groupedEvents.Clear();

			// loop all flight sim events
			foreach (FlightSimEvent eventEntry in rpnOps) {
				// loop all groups and see if it belongs to one of them
				bool found = false;
				// Labels are compared exactly, including case and the trailing space. A group is
				// created only when no existing label matches, so each label occurs once in
				// groupedEvents and each entry joins exactly one group.
				foreach (FlightSimEventGroup grp in groupedEvents) {
					if (grp.Label.Equals(eventEntry.Group)) {
						found = true;
						grp.events.Add(eventEntry);
					}
				}

				// The first entry met for a label creates its group. For example, the first "Bit
				// Operators " entry after sorting creates that group, and later ones join it
				// through the loop above.
				if (!found) {
					FlightSimEventGroup g = new FlightSimEventGroup(eventEntry.Group);
					g.events.Add(eventEntry);
					groupedEvents.Add(g);
				}
			}

			// Groups are ordered by FlightSimEventGroup's own comparison. Then each group's
			// entries are sorted again with the same comparison used for rpnOps.
			groupedEvents.Sort();
			foreach (FlightSimEventGroup grp in groupedEvents) { grp.events.Sort(); }
		}

		/// <summary>
		/// Helper to check if an operator exists.
		/// </summary>
		/// <param name="evtStr">The Reverse Polish operator as a string</param>
		public bool IsEvent(string evtStr) {

			// A linear scan over the flat list, so the cost grows with the number of entries. The
			// first match returns at once.
			foreach (FlightSimEvent evt in rpnOps) {
				// Both sides are lower-cased, so the check ignores case: IsEvent("COS") compares
				// "cos" with "cos" and returns true. Only whole tokens match, never substrings. A
				// null evtStr throws NullReferenceException at the first comparison, while an
				// empty rpnOps returns false without touching it.
				if (evt.SimulatorEventName.ToLower().Equals(evtStr.ToLower())) {
					return true;
				}
			}

			// Reached when no entry matches, including when rpnOps is empty.
			return false;
		}
	}
}
