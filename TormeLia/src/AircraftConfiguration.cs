/*
 * Holds one aircraft's control profile in public fields that XmlSerializer reads and writes:
 * button and axis bindings, Saitek panel overrides, auto-run scripts, layer labels, and links to
 * template profiles. Each All* property lazily builds and caches a merged list. The list holds
 * this profile's own items, then the items of each linked template that Definitions.Instance can
 * resolve, including those templates' own links. The mutator methods edit the persisted lists and
 * null the matching cache, so the next read rebuilds it. The script lookups walk the same bindings
 * to gather the scripts and RPN code a profile needs, and the clone methods deep-copy items from
 * one profile into another.
 */
using TormeLia.Scripting;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TormeLia
{
    public class AircraftConfiguration : IComparable<AircraftConfiguration>
    {
        /// <summary>
        /// Set from the title passed to the constructor. ToString returns it and CompareTo orders
        /// by it, so sorting a list of profiles sorts them by this value.
        /// </summary>
        public string aircraftId;
        public string airFileId;
        public bool loadFromMaster;

        public List<GlobalHotkey> buttons;
        public List<GlobalAxis> axis;
        public List<string> overrideSaitekPanelInMidiMode;
        public List<SaitekPanels.SaitekEvent> overrideSaitekEvents;
        public List<SaitekPanels.SaitekVariable> overrideSaitekVariables;
        public List<AutoScript> autoScripts;
        public Guid virtualGaugesTemplateGuid; //used for MCDUs and PFDs  - they're virtually stored on the file
        public Guid desktopGaugesTemplateGuid; //used for Saitek and G600 gauges - they're actually stored in local files
        public Guid webGaugesTemplateGuid;     //used for web gauges (external) - they're stored in cache folder
        public Guid desktopWebsTemplateGuid;   //used for local browser instances
        /// <summary>
        /// Persisted ids of remote scripts. CleanRemoteScripts prunes this list, keeping only ids
        /// that are still scripts and that appear in activeRemoteScriptIds.
        /// </summary>
        public List<string> remoteScriptIds;
        /// <summary>
        /// Ids registered through AddRemoteScript since the last CleanRemoteScripts. That method
        /// clears this list after pruning, so an id must be registered again before the next clean
        /// or it will be dropped.
        /// </summary>
        public List<string> activeRemoteScriptIds;
        public Guid bVarProfileGuid; //what profile to use for custom variables 
        /// <summary>
        /// Ids of template profiles whose items follow this profile's own in every All* list.
        /// Reading any All* property removes the ids that Definitions.Instance.GetTemplate cannot
        /// resolve.
        /// </summary>
        public List<string> linkedTemplates;
        public WearAndTear.WTConfig wearTearConfig;
        public List<ControlLayerLabel> layerLabels;

        [XmlIgnore]
        private List<string> scriptIdList;
        [XmlIgnore]
        private List<GlobalHotkey> _buttons;
        [XmlIgnore]
        private List<GlobalAxis> _axis;
        [XmlIgnore]
        private List<string> _overrideSaitekPanelInMidiMode;
        [XmlIgnore]
        private List<SaitekPanels.SaitekEvent> _overrideSaitekEvents;
        [XmlIgnore]
        private List<SaitekPanels.SaitekVariable> _overrideSaitekVariables;
        [XmlIgnore]
        private List<AutoScript> _autoScripts;

        /// <summary>
        /// XmlSerializer needs a parameterless constructor. Lists that the XML does not set stay
        /// null, which is why the All* getters test the persisted lists for null.
        /// </summary>
        public AircraftConfiguration() { }

        /// <summary>
        /// Creates the per-profile lists empty. linkedTemplates, remoteScriptIds and
        /// activeRemoteScriptIds stay null; CleanRemoteScripts creates the two remote lists.
        /// </summary>
        public AircraftConfiguration(string title, string airFileId)
        {
            this.aircraftId = title;
            this.airFileId = airFileId;

            this.buttons = new List<GlobalHotkey>();
            this.axis = new List<GlobalAxis>();
            this.overrideSaitekPanelInMidiMode = new List<string>();
            this.overrideSaitekEvents = new List<SaitekPanels.SaitekEvent>();
            this.overrideSaitekVariables = new List<SaitekPanels.SaitekVariable>();
            this.autoScripts = new List<AutoScript>();

            this.layerLabels = new List<ControlLayerLabel>();
        }

        /// <summary>
        /// The caches cannot see edits made to a template or to linkedTemplates directly. Call this
        /// afterwards so every All* list is rebuilt on its next read. scriptIdList is not touched.
        /// </summary>
        public void ResetAllLists()
        {
            _axis = null;
            _buttons = null;
            _overrideSaitekPanelInMidiMode = null;
            _overrideSaitekEvents = null;
            _overrideSaitekVariables = null;
            _autoScripts = null;
        }
        /// <summary>
        /// Lets only the auto-script list be rebuilt, for example after template auto-scripts
        /// change.
        /// </summary>
        public void ResetAutoscripts()
        {
            _autoScripts = null;
        }

        /// <summary>
        /// Merged button list: own bindings first, then each resolvable template's AllButtons in
        /// linkedTemplates order. The list is built once and reused until the cache is nulled.
        /// </summary>
        [XmlIgnore()]
        public List<GlobalHotkey> AllButtons
        {
            get
            {
                if (this._buttons == null)
                {
                    this._buttons = new List<GlobalHotkey>();
                    if (this.buttons != null)
                    {
                        foreach (var x in this.buttons)
                        {
                            // The flag is written on the stored object itself. The same instance
                            // reads false here and true when reached through a profile that links
                            // this one as a template, whichever merge ran last.
                            x.fromTemplate = false;
                            this._buttons.Add(x);
                        }
                    }
                    if (this.linkedTemplates != null)
                    {
                        var toDelete = new List<string>();
                        foreach (var templateId in this.linkedTemplates)
                        {
                            var template = Definitions.Instance.GetTemplate(templateId);
                            if (template != null)
                            {
                                // template.AllButtons already includes that template's own linked
                                // templates, so chains of templates are flattened and items from
                                // every depth are marked fromTemplate.
                                foreach (var x in template.AllButtons)
                                {
                                    x.fromTemplate = true;
                                    this._buttons.Add(x);
                                }
                            }
                            else
                            {
                                // Missing ids are collected and removed after the loop, because
                                // removing from linkedTemplates while foreach enumerates it would
                                // throw InvalidOperationException.
                                toDelete.Add(templateId);
                            }
                        }
                        foreach (var templateId in toDelete)
                        {
                            this.linkedTemplates.Remove(templateId);
                        }
                    }
                }
                // The cache itself is returned, and items added to it are not saved into buttons.
                // Persistent changes go through AddButton, RemoveButton or AddButtonRange.
                return _buttons;
            }
        }
        /// <summary>
        /// Same merge as AllButtons, for axis bindings, with the same fromTemplate marking and the
        /// same pruning of unresolved template ids.
        /// </summary>
        [XmlIgnore()]
        public List<GlobalAxis> AllAxis
        {
            get
            {
                if (this._axis == null)
                {
                    this._axis = new List<GlobalAxis>();
                    if (this.axis != null)
                    {
                        foreach (var x in this.axis)
                        {
                            x.fromTemplate = false;
                            this._axis.Add(x);
                        }
                    }
                    if (this.linkedTemplates != null)
                    {
                        var toDelete = new List<string>();
                        foreach (var templateId in this.linkedTemplates)
                        {
                            var template = Definitions.Instance.GetTemplate(templateId);
                            if (template != null)
                            {
                                foreach (var x in template.AllAxis)
                                {
                                    x.fromTemplate = true;
                                    this._axis.Add(x);
                                }
                            }
                            else
                            {
                                toDelete.Add(templateId);
                            }
                        }
                        foreach (var templateId in toDelete)
                        {
                            this.linkedTemplates.Remove(templateId);
                        }

                    }
                }
                return _axis;
            }
        }
        /// <summary>
        /// Same merge for panel names, which carry no fromTemplate flag. Entries are not
        /// deduplicated, so a name set both here and in a template appears twice.
        /// </summary>
        [XmlIgnore()]
        public List<string> AllOverrideSaitekPanelInMidiMode
        {
            get
            {
                if (this._overrideSaitekPanelInMidiMode == null)
                {
                    this._overrideSaitekPanelInMidiMode = new List<string>();
                    if (this.overrideSaitekPanelInMidiMode != null)
                    {
                        _overrideSaitekPanelInMidiMode.AddRange(this.overrideSaitekPanelInMidiMode);
                    }
                    if (this.linkedTemplates != null)
                    {
                        var toDelete = new List<string>();
                        foreach (var templateId in this.linkedTemplates)
                        {
                            var template = Definitions.Instance.GetTemplate(templateId);
                            if (template != null)
                            {
                                foreach (var x in template.AllOverrideSaitekPanelInMidiMode)
                                {
                                    _overrideSaitekPanelInMidiMode.Add(x);
                                }
                            }
                            else
                            {
                                toDelete.Add(templateId);
                            }
                        }
                        foreach (var templateId in toDelete)
                        {
                            this.linkedTemplates.Remove(templateId);
                        }

                    }
                }
                return _overrideSaitekPanelInMidiMode;
            }
        }

        /// <summary>
        /// Replaces rather than appends. With autoScripts [A, B], passing [C] leaves [C]. The cache
        /// is nulled so AllAutoScripts picks up the change.
        /// </summary>
        internal void AddAutoScriptsRange(List<AutoScript> autoScripts)
        {
            this.autoScripts.Clear();
            this.autoScripts.AddRange(autoScripts);
            _autoScripts = null;
        }

        /// <summary>
        /// Replaces the stored overrides with the given items and marks the merged list stale.
        /// </summary>
        internal void AddOverrideSaitekEventsRange(List<SaitekPanels.SaitekEvent> overrideSaitekEvents)
        {
            this.overrideSaitekEvents.Clear();
            this.overrideSaitekEvents.AddRange(overrideSaitekEvents);
            _overrideSaitekEvents = null;
        }

        /// <summary>
        /// Replaces the stored variable overrides with the given items and marks the merged list
        /// stale.
        /// </summary>
        internal void AddOverrideSaitekVariablesRange(List<SaitekPanels.SaitekVariable> overrideSaitekVariables)
        {
            this.overrideSaitekVariables.Clear();
            this.overrideSaitekVariables.AddRange(overrideSaitekVariables);
            _overrideSaitekVariables = null;
        }

        /// <summary>
        /// Own overrides come before template ones, so code that stops at the first match for an
        /// event sees this profile's override first. Items carry no fromTemplate flag.
        /// </summary>
        [XmlIgnore()]
        public List<SaitekPanels.SaitekEvent> AllOverrideSaitekEvents
        {
            get
            {
                if (this._overrideSaitekEvents == null)
                {
                    this._overrideSaitekEvents = new List<SaitekPanels.SaitekEvent>();
                    if (this.overrideSaitekEvents != null)
                    {
                        _overrideSaitekEvents.AddRange(this.overrideSaitekEvents);
                    }
                    if (this.linkedTemplates != null)
                    {
                        var toDelete = new List<string>();
                        foreach (var templateId in this.linkedTemplates)
                        {
                            var template = Definitions.Instance.GetTemplate(templateId);
                            if (template != null)
                            {
                                foreach (var x in template.AllOverrideSaitekEvents)
                                {
                                    _overrideSaitekEvents.Add(x);
                                }
                            }
                            else
                            {
                                toDelete.Add(templateId);
                            }
                        }
                        foreach (var templateId in toDelete)
                        {
                            this.linkedTemplates.Remove(templateId);
                        }
                    }
                }
                return _overrideSaitekEvents;
            }
        }

        /// <summary>
        /// Same ordering as AllOverrideSaitekEvents: own variable overrides first, then template
        /// ones, with unresolved template ids pruned.
        /// </summary>
        [XmlIgnore()]
        public List<SaitekPanels.SaitekVariable> AllOverrideSaitekVariables
        {
            get
            {
                if (this._overrideSaitekVariables == null)
                {
                    this._overrideSaitekVariables = new List<SaitekPanels.SaitekVariable>();
                    if (this.overrideSaitekVariables != null)
                    {
                        _overrideSaitekVariables.AddRange(this.overrideSaitekVariables);
                    }
                    if (this.linkedTemplates != null)
                    {
                        var toDelete = new List<string>();
                        foreach (var templateId in this.linkedTemplates)
                        {
                            var template = Definitions.Instance.GetTemplate(templateId);
                            if (template != null)
                            {
                                foreach (var x in template.AllOverrideSaitekVariables)
                                {
                                    _overrideSaitekVariables.Add(x);
                                }
                            }
                            else
                            {
                                toDelete.Add(templateId);
                            }
                        }
                        foreach (var templateId in toDelete)
                        {
                            this.linkedTemplates.Remove(templateId);
                        }
                    }
                }
                return _overrideSaitekVariables;
            }
        }

        /// <summary>
        /// Merged auto-scripts, marked the same way as AllButtons. CleanRemoteScripts resets the
        /// loaded flag on every item returned here, including items from templates.
        /// </summary>
        [XmlIgnore()]
        public List<AutoScript> AllAutoScripts
        {
            get
            {
                if (this._autoScripts == null)
                {
                    this._autoScripts = new List<AutoScript>();
                    if (this.autoScripts != null)
                    {
                        foreach (var x in this.autoScripts)
                        {
                            x.fromTemplate = false;
                            this._autoScripts.Add(x);
                        }
                    }
                    if (this.linkedTemplates != null)
                    {
                        var toDelete = new List<string>();
                        foreach (var templateId in this.linkedTemplates)
                        {
                            var template = Definitions.Instance.GetTemplate(templateId);
                            if (template != null)
                            {
                                foreach (var x in template.AllAutoScripts)
                                {
                                    x.fromTemplate = true;
                                    this._autoScripts.Add(x);
                                }
                            }
                            else
                            {
                                toDelete.Add(templateId);
                            }
                        }
                        foreach (var templateId in toDelete)
                        {
                            this.linkedTemplates.Remove(templateId);
                        }
                    }
                }
                return _autoScripts;
            }
        }

        /// <summary>
        /// Removes the first Equals match from this profile's own list only. Items coming from a
        /// template cannot be removed here. The cache is nulled even when nothing was removed.
        /// </summary>
        public void RemoveButton(GlobalHotkey ghk)
        {
            if (buttons.Contains(ghk))
            {
                buttons.Remove(ghk);
            }
            _buttons = null;
        }

        public void AddButton(GlobalHotkey ghk)
        {
            buttons.Add(ghk);
            _buttons = null;
        }

        /// <summary>
        /// Replaces the whole own button list with the given items.
        /// </summary>
        public void AddButtonRange(List<GlobalHotkey> ghks)
        {
            buttons.Clear();
            buttons.AddRange(ghks);
            _buttons = null;
        }

        /// <summary>
        /// Removes the first Equals match from own axes and nulls the axis cache, so template axes
        /// stay.
        /// </summary>
        public void RemoveAxis(GlobalAxis gax)
        {
            if (axis.Contains(gax))
            {
                axis.Remove(gax);
            }
            _axis = null;
        }

        public void AddAxis(GlobalAxis gax)
        {
            axis.Add(gax);
            _axis = null;
        }

        /// <summary>
        /// Replaces the whole own axis list with the given items.
        /// </summary>
        public void AddAxisRange(List<GlobalAxis> gaxs)
        {
            axis.Clear();
            axis.AddRange(gaxs);
            _axis = null;
        }

        [XmlIgnore()]
        public List<string> AlloverrideSaitekPanelInMidiMode
        {
            get { return null; }
        }

        [XmlIgnore()]
        public List<SaitekPanels.SaitekEvent> AlloverrideSaitekEvents
        {
            get { return null; }
        }

        [XmlIgnore()]
        public List<SaitekPanels.SaitekVariable> AlloverrideSaitekVariables
        {
            get { return null; }
        }

        [XmlIgnore()]
        public List<AutoScript> AllautoScripts
        {
            get { return null; }
        }

        /// <summary>
        /// Scans the merged axes, including template axes, and rebuilds the AllAxis cache if it is
        /// stale. It returns true on the first axis whose Action is either tiller name.
        /// </summary>
        [XmlIgnore()]
        public bool HasTiller
        {
            get
            {
                foreach (var gax in this.AllAxis)
                {
                    if (gax.Action.Equals("Tiller") || gax.Action.Equals("AXIS_TILLER_SET"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Builds a new profile under another id. The constructor gives fresh lists, and the
        /// source's items are cloned into them one by one. The source lists must be non-null,
        /// because foreach over a null list throws.
        /// </summary>
        internal AircraftConfiguration CloneTo(string aircraftId)
        {
            AircraftConfiguration retval = new AircraftConfiguration(aircraftId, this.airFileId);

            foreach (var b in this.buttons)
            {
                retval.buttons.Add(b.Clone());
            }
            foreach (var b in this.axis)
            {
                retval.axis.Add(b.Clone());
            }
            foreach (var b in this.overrideSaitekPanelInMidiMode)
            {
                // Null panel names become empty strings in the copy.
                retval.overrideSaitekPanelInMidiMode.Add(b == null ? "" : b);
            }
            foreach (var b in this.overrideSaitekVariables)
            {
                retval.overrideSaitekVariables.Add(b.Clone());
            }
            foreach (var b in this.overrideSaitekEvents)
            {
                retval.overrideSaitekEvents.Add(b.Clone());
            }
            foreach (var b in this.autoScripts)
            {
                retval.autoScripts.Add(b.Clone());
            }
            // The id list is copied into a new list so that pruning in one profile leaves the
            // other's list alone. The templates themselves are shared by id, not copied.
            if (this.linkedTemplates != null)
            {
                retval.linkedTemplates = new List<string>();
                retval.linkedTemplates.AddRange(this.linkedTemplates);
            }
            if (this.layerLabels != null)
            {
                retval.layerLabels = new List<ControlLayerLabel>();
                foreach (var xl in this.layerLabels)
                {
                    retval.layerLabels.Add(xl.Clone());
                }
            }
            // These template guids and the variable profile guid are copied as values.
            retval.desktopGaugesTemplateGuid = this.desktopGaugesTemplateGuid;
            retval.webGaugesTemplateGuid = this.webGaugesTemplateGuid;
            retval.desktopWebsTemplateGuid = this.desktopWebsTemplateGuid;
            retval.bVarProfileGuid = this.bVarProfileGuid;

            return retval;
        }

        /// <summary>
        /// Appends clones of the other profile's controls to this profile's lists. linkedTemplates
        /// are concatenated without a duplicate check, while layerLabels and the guids are replaced
        /// outright. The All* caches are left as they are, so ResetAllLists makes them reflect the
        /// merge.
        /// </summary>
        internal void CloneMergeControls(AircraftConfiguration otherCfg)
        {
            foreach (var b in otherCfg.buttons)
            {
                this.buttons.Add(b.Clone());
            }
            foreach (var b in otherCfg.axis)
            {
                this.axis.Add(b.Clone());
            }
            foreach (var b in otherCfg.overrideSaitekPanelInMidiMode)
            {
                this.overrideSaitekPanelInMidiMode.Add(b == null ? "" : b);
            }
            foreach (var b in otherCfg.overrideSaitekVariables)
            {
                this.overrideSaitekVariables.Add(b.Clone());
            }
            foreach (var b in otherCfg.overrideSaitekEvents)
            {
                this.overrideSaitekEvents.Add(b.Clone());
            }
            foreach (var b in otherCfg.autoScripts)
            {
                this.autoScripts.Add(b.Clone());
            }
            if (otherCfg.linkedTemplates != null)
            {
                if (this.linkedTemplates == null)
                {
                    this.linkedTemplates = new List<string>();
                }
                this.linkedTemplates.AddRange(otherCfg.linkedTemplates);
            }
            if (otherCfg.layerLabels != null)
            {
                this.layerLabels = new List<ControlLayerLabel>();
                foreach (var xl in otherCfg.layerLabels)
                {
                    this.layerLabels.Add(xl.Clone());
                }
            }
            this.desktopGaugesTemplateGuid = otherCfg.desktopGaugesTemplateGuid;
            this.webGaugesTemplateGuid = otherCfg.webGaugesTemplateGuid;
            this.desktopWebsTemplateGuid = otherCfg.desktopWebsTemplateGuid;
            this.bVarProfileGuid = otherCfg.bVarProfileGuid;
        }

        /// <summary>
        /// Collects script ids from bindings, then resolves them. Only this profile's own lists are
        /// scanned here; linked templates are covered by the recursive call at the end. Script ids
        /// are event names of SCRIPT-type button events, assigned-axis names, Saitek event
        /// down-event names, auto-script ids and remote ids.
        /// </summary>
        public List<Scripting.Script> GetScriptsInUse()
        {
            this.scriptIdList = new List<string>();
            foreach (var b in this.buttons)
            {
                // On buttons, only events typed SCRIPT count. Axis and Saitek event names below
                // are taken whatever their type.
                if (b.downEvent != null && b.downEvent.type == SimConnectDefinitions.FS_EVENT_TYPE.SCRIPT)
                {
                    if (!scriptIdList.Contains(b.downEvent.SimulatorEventName))
                    {
                        scriptIdList.Add(b.downEvent.SimulatorEventName);
                    }
                }
                if (b.upEvent != null && b.upEvent.type == SimConnectDefinitions.FS_EVENT_TYPE.SCRIPT)
                {
                    if (!scriptIdList.Contains(b.upEvent.SimulatorEventName))
                    {
                        scriptIdList.Add(b.upEvent.SimulatorEventName);
                    }
                }
            }
            foreach (var b in this.axis)
            {
                if (b.assignedAxis != null)
                {
                    if (b.assignedAxis.SimulatorEventName != null)
                    {
                        if (!scriptIdList.Contains(b.assignedAxis.SimulatorEventName))
                        {
                            scriptIdList.Add(b.assignedAxis.SimulatorEventName);
                        }
                    }
                }
            }
            if (this.overrideSaitekEvents != null)
            {
                foreach (var x in this.overrideSaitekEvents)
                {
                    if (x.downEvent != null)
                    {
                        if (!scriptIdList.Contains(x.downEvent.SimulatorEventName))
                        {
                            scriptIdList.Add(x.downEvent.SimulatorEventName);
                        }
                    }
                }
            }
            foreach (AutoScript x in this.autoScripts)
            {
                if (!scriptIdList.Contains(x.scriptId))
                {
                    scriptIdList.Add(x.scriptId);
                }
            }
            // Remote ids are appended without the Contains check. Duplicates do no harm, because
            // resolved scripts are deduplicated below.
            if (this.remoteScriptIds != null)
            {
                scriptIdList.AddRange(this.remoteScriptIds);
            }

            List<Scripting.Script> retval = new List<Scripting.Script>();
            foreach (var id in this.scriptIdList)
            {
                Scripting.Script script = Definitions.Instance.GetScript(id);
                if (script != null) //can be null because some scripts are not saitek scripts e.g.: autopilot display
                {
                    if (!retval.Contains(script)) //safe check
                    {
                        retval.Add(script);
                        // Sub-scripts are expanded one level only. A sub-script's own sub-scripts
                        // are not looked up here.
                        List<string> subScriptIds = script.GetSubScriptIDs();
                        foreach (var sId in subScriptIds)
                        {
                            var subScript = Definitions.Instance.GetScript(sId);
                            if (subScript != null)
                            {
                                if (!retval.Contains(subScript))
                                {
                                    retval.Add(subScript);
                                }
                            }
                        }
                    }
                }
            }
            //get all script from ALL the templates that I depend on as well
            //search thru all templates
            if (this.linkedTemplates != null)
            {
                // Each template fills its own scriptIdList and returns its scripts, which are
                // appended without a Contains check. A script used both here and in a template
                // therefore appears twice.
                foreach (var t in this.linkedTemplates)
                {
                    var templateConfiguration = Definitions.Instance.GetTemplate(t);
                    if (templateConfiguration != null)
                    {
                        retval.AddRange(templateConfiguration.GetScriptsInUse());
                    }
                }
            }
            return retval;

        }

        /// <summary>
        /// Gathers RPN code only from this profile's button down and up events, then recursively
        /// from linked templates. Axes, Saitek overrides and auto-scripts add nothing.
        /// </summary>
        public List<String> GetScriptCodeInUse()
        {
            List<string> retval = new List<string>();

            foreach (var b in this.buttons)
            {
                string s;
                s = GetScriptCode(b.downEvent);
                if (s != null)
                {
                    retval.Add(s);
                }
                s = GetScriptCode(b.upEvent);
                if (s != null)
                {
                    retval.Add(s);
                }
            }

            if (this.linkedTemplates != null)
            {
                foreach (var t in this.linkedTemplates)
                {
                    var templateConfiguration = Definitions.Instance.GetTemplate(t);
                    if (templateConfiguration != null)
                    {
                        retval.AddRange(templateConfiguration.GetScriptCodeInUse());
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Turns an event into an RPN string. With ValueToSet 1 and name FOO, LVAR gives "1
        /// (&gt;L:FOO, Number)" and LVARINT gives "1 (&gt;L:FOO)". SINGLE with Index 2 gives "1 2
        /// (&gt;K:2:FOO)". Other types, SINGLE with Index 0 or less, and a null event give null.
        /// </summary>
        private string GetScriptCode(SimConnectDefinitions.FlightSimEvent keyEvent)
        {
            if (keyEvent != null)
            {
                if (keyEvent.type == SimConnectDefinitions.FS_EVENT_TYPE.RPN)
                {
                    return keyEvent.SimulatorEventName;
                }
                else if (keyEvent.type == SimConnectDefinitions.FS_EVENT_TYPE.LVAR)
                {
                    return keyEvent.ValueToSet.ToString() + " (>L:" + keyEvent.SimulatorEventName + ", Number)";
                }
                else if (keyEvent.type == SimConnectDefinitions.FS_EVENT_TYPE.LVARINT)
                {
                    return keyEvent.ValueToSet.ToString() + " (>L:" + keyEvent.SimulatorEventName + ")";
                }
                else if (keyEvent.type == SimConnectDefinitions.FS_EVENT_TYPE.SINGLE && keyEvent.Index > 0)
                {
                    return keyEvent.ValueToSet.ToString() + " " + keyEvent.Index.ToString() + " (>K:2:" + keyEvent.SimulatorEventName + ")";
                }
            }
            return null;
        }

        /// <summary>
        /// Registers a remote script as both stored and active, with no duplicates in either list.
        /// Ids already found by the last GetScriptsInUse call are skipped.
        /// </summary>
        public void AddRemoteScript(string scriptId)
        {
            if (scriptIdList == null)
            {
                scriptIdList = new List<string>();
            }
            if (!scriptIdList.Contains(scriptId))
            {
                if (!remoteScriptIds.Contains(scriptId))
                {
                    remoteScriptIds.Add(scriptId);
                }
                if (!activeRemoteScriptIds.Contains(scriptId))
                {
                    activeRemoteScriptIds.Add(scriptId);
                }
            }
        }

        /// <summary>
        /// Prunes remote ids. A stored id is kept only if Definitions still knows it as a script
        /// and it was registered since the last clean. Example: remote [a, b] and active [a] leave
        /// remote [a] and active [].
        /// </summary>
        public void CleanRemoteScripts()
        {
            if (remoteScriptIds == null)
            {
                remoteScriptIds = new List<string>();
            }
            // A missing active list is seeded from the stored ids, so a first clean keeps every id
            // that is still a script.
            if (activeRemoteScriptIds == null)
            {
                activeRemoteScriptIds = new List<string>();
                activeRemoteScriptIds.AddRange(remoteScriptIds);
            }
            var toDelete = new List<string>();
            foreach (var id in remoteScriptIds)
            {
                if (!Definitions.Instance.IsScript(id))
                {
                    toDelete.Add(id);
                }
                else if (!activeRemoteScriptIds.Contains(id))
                {
                    toDelete.Add(id);
                }
            }
            foreach (var id in toDelete)
            {
                remoteScriptIds.Remove(id);
            }
            // Clearing starts a new round: each remote script must be registered again through
            // AddRemoteScript to survive the next clean.
            activeRemoteScriptIds.Clear();
            foreach (var x in this.AllAutoScripts)
            {
                // Resets loaded on own and template auto-scripts alike, since AllAutoScripts
                // returns the shared instances.
                x.loaded = false;
            }
        }

        /// <summary>
        /// True only when every control list is empty and no template is linked. Layer labels,
        /// guids and remote scripts are not considered. The own lists must be non-null.
        /// </summary>
        public bool isEmpty
        {
            get
            {
                if (this.buttons.Count > 0)
                {
                    return false;
                }
                if (this.axis.Count > 0)
                {
                    return false;
                }
                if (this.overrideSaitekPanelInMidiMode.Count > 0)
                {
                    return false;
                }
                if (this.overrideSaitekEvents.Count > 0)
                {
                    return false;
                }
                if (this.overrideSaitekVariables.Count > 0)
                {
                    return false;
                }
                if (this.autoScripts.Count > 0)
                {
                    return false;
                }
                if (this.linkedTemplates != null && this.linkedTemplates.Count > 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Empties the control lists but keeps the same list objects. Templates and layer labels
        /// are dropped by setting them to null. The All* caches are not reset; ResetAllLists makes
        /// them rebuild.
        /// </summary>
        public void Clear()
        {
            this.buttons.Clear();
            this.axis.Clear();
            this.overrideSaitekPanelInMidiMode.Clear();
            this.overrideSaitekEvents.Clear();
            this.overrideSaitekVariables.Clear();
            this.autoScripts.Clear();
            this.linkedTemplates = null;
            this.layerLabels = null;
        }

        public override string ToString()
        {
            return aircraftId;
        }

        /// <summary>
        /// Orders profiles by aircraftId using string.CompareTo, which is culture-sensitive.
        /// </summary>
        public int CompareTo(AircraftConfiguration other)
        {
            return this.aircraftId.CompareTo(other.aircraftId);
        }

        /// <summary>
        /// Adds the panel name only if it is not already present, then marks the merged list stale.
        /// </summary>
        public void AddOverrideSaitekPanelInMidiMode(string v)
        {
            if (!this.overrideSaitekPanelInMidiMode.Contains(v))
            {
                this.overrideSaitekPanelInMidiMode.Add(v);
            }
            this._overrideSaitekPanelInMidiMode = null;
        }

        /// <summary>
        /// Upsert keyed on varId. On a match only lVar is copied into the existing entry and the
        /// argument object is not stored. Otherwise the argument itself is added.
        /// </summary>
        public void AddOverrideSaitekVariable(SaitekPanels.SaitekVariable saitekVariable)
        {
            bool wasAdded = false;
            foreach (var v in this.overrideSaitekVariables)
            {
                if (v.varId == saitekVariable.varId)
                {
                    v.lVar = saitekVariable.lVar;
                    wasAdded = true;
                    break;
                }
            }
            if (!wasAdded)
            {
                this.overrideSaitekVariables.Add(saitekVariable);
            }
            this._overrideSaitekVariables = null;
        }

        /// <summary>
        /// Upsert keyed on sevent. On a match only downEvent is copied into the existing entry;
        /// otherwise the argument itself is added.
        /// </summary>
        public void AddOverrideSaitekEvent(SaitekPanels.SaitekEvent saitekEvent)
        {
            bool wasAdded = false;
            foreach (var e in this.overrideSaitekEvents)
            {
                if (e.sevent == saitekEvent.sevent)
                {
                    e.downEvent = saitekEvent.downEvent;
                    wasAdded = true;
                    break;
                }
            }
            if (!wasAdded)
            {
                this.overrideSaitekEvents.Add(saitekEvent);
            }
            this._overrideSaitekEvents = null;
        }

        /// <summary>
        /// Upsert keyed on scriptId. On a match the delay and type are copied into the existing
        /// entry; otherwise the argument itself is added. The scriptId of each stored auto-script
        /// must be non-null for the Equals call.
        /// </summary>
        public void AddOverrideAutoScript(AutoScript autoScript)
        {
            bool wasAdded = false;
            foreach (var a in this.autoScripts)
            {
                if (a.scriptId.Equals(autoScript.scriptId))
                {
                    a.delayMilliseconds = autoScript.delayMilliseconds;
                    a.type = autoScript.type;
                    wasAdded = true;
                    break;
                }
            }
            if (!wasAdded)
            {
                this.autoScripts.Add(autoScript);
            }
            this._autoScripts = null;
        }

        /// <summary>
        /// Returns the label of the first entry with that layer index, or null when there is none
        /// or no labels exist.
        /// </summary>
        public string GetLayerLabel(int layerNumber)
        {
            if (this.layerLabels != null)
            {
                foreach (var layer in this.layerLabels)
                {
                    if (layer.index == layerNumber)
                    {
                        return layer.label;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Null or empty labels are ignored rather than clearing an existing label; RemoveLabel
        /// does that. An existing index is relabelled in place, and a new index gets a new entry.
        /// </summary>
        public void AddUpdateLabel(int layerNumber, string label)
        {
            if (label == null || label.Length == 0)
            {
                return;
            }
            if (this.layerLabels == null)
            {
                this.layerLabels = new List<ControlLayerLabel>();
            }
            bool wasUpdated = false;
            foreach (var layer in this.layerLabels)
            {
                if (layer.index == layerNumber)
                {
                    wasUpdated = true;
                    layer.label = label;
                    break;
                }
            }
            if (!wasUpdated)
            {
                this.layerLabels.Add(new ControlLayerLabel(layerNumber, label));
            }
        }

        /// <summary>
        /// Removes the first entry with the given index. Nothing happens when labels are null or
        /// the index is absent.
        /// </summary>
        public void RemoveLabel(int layerNumber)
        {
            if (this.layerLabels == null)
            {
                return;
            }
            foreach (var layer in this.layerLabels)
            {
                if (layer.index == layerNumber)
                {
                    this.layerLabels.Remove(layer);
                    // Returning right after Remove keeps foreach from continuing over the modified
                    // list, which would throw InvalidOperationException.
                    return;
                }
            }
        }
    }
}
