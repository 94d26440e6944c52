/*
 * Collects variables, key events and scripts to be sent together. Each list stays null until its
 * first add and is reset to null by Clear. The Has methods therefore treat a null list and an
 * empty list alike. Variable dedup relies on SimVar's name-only equality.
 */
namespace TormeLia.WebAPI.JSON {
	using System;
	using Newtonsoft.Json;
	using System.Collections.Generic;

    public class LVarCommObject {

        public List<SimVar> lvars { get; set; }
        public List<KeyEvent> keyevents { get; set; }
        
        public List<Script> scripts { get; set; }

        /// <summary>
        /// Returns true if the variable was added and false if one with the same name is already
        /// present; the value does not matter.
        /// </summary>
        public bool AddVar(SimVar lv) {
            
            if (this.lvars == null) {
                this.lvars = new List<SimVar>();
            }

            if (!lvars.Contains(lv)) {
                this.lvars.Add(lv);
                return true;
            }

            return false;

        }

        

        /// <summary>
        /// Removes the first entry with the same variable name, if any.
        /// </summary>
        public void RemoveVar(SimVar lv)
        {
            if (this.lvars != null && this.lvars.Contains(lv))
            {
                this.lvars.Remove(lv);
            }
        }

        /// <summary>
        /// Requires a non-empty list when lvars is not null, since Count - 1 would be -1 otherwise.
        /// </summary>
        public void RemoveLastVar()
        {
            if (this.lvars != null)
            {
                this.lvars.RemoveAt(this.lvars.Count-1);
            }
        }

        /// <summary>
        /// Adds without a duplicate check. It changes the passed object's name by cutting at the
        /// first comma and closing the bracket, so "abc(1,2)" becomes "abc(1)". Any exception, such
        /// as a null name, is swallowed and nothing is added.
        /// </summary>
        public void ForceAddVar(SimVar lv) {
            try {
                if (this.lvars == null) {
                    this.lvars = new List<SimVar>();
                }

                if (lv.var.Contains(",")) {
                    lv.var = lv.var.Substring(0, lv.var.IndexOf(","))+")";
                }

                this.lvars.Add(lv);
            }
            catch{}
        }

        public void AddKeyEvent(KeyEvent kv) {
            if (this.keyevents == null) {
                this.keyevents = new List<KeyEvent>();
            }
            this.keyevents.Add(kv);
        }


        public void AddScript(Script sc) {
            if (this.scripts == null) {
                this.scripts = new List<Script>();
            }
            this.scripts.Add(sc);
        }

        /// <summary>
        /// Setting the lists to null rather than emptying them means the next add creates fresh
        /// lists.
        /// </summary>
        public void Clear() {
            this.lvars = null;
            this.keyevents = null;
            this.scripts = null;
        }

        

        /// <summary>
        /// True if any of the three lists holds at least one entry.
        /// </summary>
        public bool HasData() {
            if (lvars != null && lvars.Count > 0) {
                return true;
            }

            if (keyevents != null && keyevents.Count > 0) {
                return true;
            }

            if (scripts != null && scripts.Count > 0) {
                return true;
            }

            return false;
        }

        public bool HasLvars() {
            if (lvars != null && lvars.Count > 0) {
                return true;
            }

            return false;
        }

        public bool HasScripts() {
            if (scripts != null && scripts.Count > 0) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the internal list itself, which can be null.
        /// </summary>
        public List<SimVar> GetLVars() {
            return lvars;
        }
    }

}
