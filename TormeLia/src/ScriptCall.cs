/*
 * Holds one request to run a script: either a stored script named by id, with optional parameters,
 * or inline code run directly, together with its run flags and a parser created on demand. An id
 * given as "name;p1;p2" is split so the name becomes scriptId and the remaining parts become
 * parameters. The scriptCode getter later substitutes those parameters into the code and caches
 * the result until new code is set.
 */
using System.Collections.Generic;

namespace TormeLia
{
    public class ScriptCall {
        /// <summary>
        /// True when the call carries its own code instead of naming a stored script; only the two
        /// constructors that take code alone set it.
        /// </summary>
        public bool direct;
        public double scriptVarValue;
        public string scriptId;
        private string _scriptCode;
        public bool repeating;
        public bool debug;
        private List<string> parameters;
        /// <summary>
        /// Cache of _scriptCode after parameter substitution; null means the next scriptCode read
        /// rebuilds it.
        /// </summary>
        private string _paramScriptCode;
        private RPNParser _myParser;

        public ScriptCall(double varVal, string scriptId) {
            direct = false;
            scriptVarValue=varVal;
            // For an id of "Gear;5;ON", scriptId becomes "Gear" and parameters holds "5" and "ON".
            // An id without ";" leaves parameters null, which HasParameters and scriptCode treat
            // as having no parameters.
            if (scriptId.Contains(";")) {
                string[] scriptAndParams = scriptId.Split(';');
                this.scriptId= scriptAndParams[0];
                parameters=new List<string>();
                for(int i = 1; i < scriptAndParams.Length; i++) {
                    parameters.Add(scriptAndParams[i]);
                }
            } else {
                parameters = null;
                this.scriptId= scriptId;
            }
        }

        public ScriptCall(string scriptId, List<string> cprms) {
            this.direct = false;
            this.scriptId = scriptId;
            this.parameters= cprms;
        }

        public ScriptCall(string scriptCode) {
            this.direct=true;
            this._scriptCode = scriptCode;
        }

        public ScriptCall(string scriptCode, bool debug) {
            this.debug = debug;
            this.direct = true;
            this._scriptCode = scriptCode;
        }

        /// <summary>
        /// A stored script, prepared with its id, code and repeat flag.
        /// </summary>
        public ScriptCall(Scripting.Script script) {
            this.direct = false;
            this.scriptId = script.scriptId;
            this._scriptCode = script.script;
            this.repeating = script.repeat;
        }

        public ScriptCall(double varVal, string scriptId, bool repeating) {
            direct = false;
            scriptVarValue=varVal;
            if (scriptId.Contains(";")) {
                string[] scriptAndParams = scriptId.Split(';');
                this.scriptId= scriptAndParams[0];
                parameters=new List<string>();
                for(int i = 1; i < scriptAndParams.Length; i++) {
                    parameters.Add(scriptAndParams[i]);
                }
            } else {
                parameters = null;
                this.scriptId= scriptId;
            }
            this.repeating= repeating;
        }

        public RPNParser Parser {
            get {
                // Created on first read, so repeated reads return the same parser until the setter
                // replaces it.
                if(_myParser == null) {
                    _myParser=new RPNParser();
                }
                return _myParser;
            }
            set {
                _myParser=value;
            }
        }

        public string scriptCode {
            get {
                if (_paramScriptCode == null) {
                    _paramScriptCode = _scriptCode;
                    if (parameters!=null) {
                        for(int i = 0; i < parameters.Count; i++) {
                            // Parameter i replaces every occurrence of "param" followed by i+1.
                            // With parameters "5" and "ON", the code "param1 (>L:X) param2"
                            // becomes "5 (>L:X) ON".
                            _paramScriptCode= _paramScriptCode.Replace("param"+(i+1).ToString(), parameters[i]);
                        }
                    }
                }
                return _paramScriptCode;
            }
            set {
                this._scriptCode= value;
                // Clearing the cache makes the next read redo the substitution on the new code.
                this._paramScriptCode= null;
            }
        }

        public bool HasParameters {
            get {
                return parameters != null && parameters.Count > 0;
            }
        }

        public override string ToString() {
            // Prefers the id; calls without an id show their substituted code instead.
            if (scriptId != null) {
                return scriptId.ToString();
            } else {
                return scriptCode;
            }
        }
    }
}
