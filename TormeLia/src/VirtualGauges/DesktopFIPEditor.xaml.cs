/*
 * Edits the gauge definitions in the user's gauge list. Picking a gauge loads it into
 * currentGauge, and ShowGauge then rebuilds the element, area and script lists from its definition
 * and refreshes a live preview window. That window runs on a clone prepared by the handler and is
 * fed through UpdateWPF. The list controls write the selection fields or reorder the definition's
 * lists through MoveItem and DropItem. Every editor's apply, and every add, remove or move, calls
 * ShowGauge again, so the lists and the preview always show the current definition. Save
 * serializes the definition and copies each named picture the image manager holds into a "1024"
 * folder next to the file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using TormeLia.SaitekPanels.XmlConfiguration;
using TormeLia.VirtualGauges.Editor;
using Element = TormeLia.SaitekPanels.XmlConfiguration.Element;
using Image = TormeLia.SaitekPanels.XmlConfiguration.Image;

namespace TormeLia.VirtualGauges
{
    /// <summary>
    /// Editor of the user's own gauges (UserGauges folder): lists the elements and mouse areas of
    /// the chosen gauge with the Editor controls, opens their editors, and shows the gauge live in
    /// a preview gauge window fed by the handler's data (UpdateWPF). Save writes the definition and
    /// its pictures (into the "1024" folder beside it, where the handlers load them from).
    /// </summary>
    public partial class DesktopFIPEditor : Window
    {
        private readonly DesktopFIPHandler handler;
        private readonly ImageManager myImgManager;
        private readonly Definitions profile = Definitions.Instance;
        /// <summary>
        /// The definition being edited. Editors change it in place, and the preview only ever
        /// receives clones of it.
        /// </summary>
        private FlightSimGauge currentGauge;
        /// <summary>
        /// Created by the first ShowGauge that has a definition, then reused for later gauges. The
        /// Closed handler closes it and sets it back to null.
        /// </summary>
        private DesktopFIP preview;
        private Element selectedElement;
        private Area selectedArea;
        /// <summary>
        /// Holds a Macro, an Update, a visibility part or the initialize part, so its type is
        /// checked wherever it is used. ShowGauge clears all three selection fields because it
        /// replaces the controls that set them.
        /// </summary>
        private object selectedScript;

        public DesktopFIPEditor(DesktopFIPHandler handler, ImageManager imgManager)
        {
            InitializeComponent();
            this.handler = handler;
            myImgManager = imgManager;
            // The preview has no owner, so it would stay open after the editor closes unless this
            // handler closes it.
            Closed += DesktopFIPEditor_Closed;
            // If the user gauge configuration or its list is missing, the combo stays empty and
            // nothing can be edited.
            if (profile.userGauges != null && profile.userGauges.config != null && profile.userGauges.config.GaugeList != null)
            {
                foreach (FlightSimGauge g in profile.userGauges.config.GaugeList)
                {
                    cbGauges.Items.Add(g);
                }
            }
        }

        public void UpdateWPF(GaugeHelper.variableDataStruct sus, Dictionary<string, uint> variableList, Dictionary<string, uint> stringList, SimFacilitiesList facilities)
        {
            // Before any gauge has been shown there is no preview, and the data is dropped.
            if (preview != null)
            {
                preview.UpdateWPF(sus, variableList, stringList, facilities, IMAGE_REQUESTER.DESKTOP_FIP);
            }
        }

        private void cbGauges_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The pattern check also rejects a cleared selection, which is null.
            if (!(cbGauges.SelectedItem is FlightSimGauge gauge)) return;
            currentGauge = gauge;
            try
            {
                // reads the file and registers the gauge's pictures, as for a gauge window
                if (File.Exists(gauge.File))
                    handler.PrepareGauge(gauge);
                // PrepareGauge leaves the copy with the macros filled in; the definition as written is edited
                if (gauge.gaugeDef != null && gauge.gaugeDef.macros != null && gauge.gaugeDef.macros.Count > 0)
                    gauge.gaugeDef = XmlTools.XmlDeserialize<GaugeDefinition>(File.ReadAllText(gauge.File));
            }
            catch { }
            ShowGauge();
        }

        /// <summary>
        /// Rebuilds the lists and the preview after the gauge or one of its parts changed.
        /// </summary>
        private void ShowGauge()
        {
            elementsPanel.Children.Clear();
            areasPanel.Children.Clear();
            scriptsPanel.Children.Clear();
            selectedElement = null;
            selectedArea = null;
            selectedScript = null;
            // The panels are emptied before this check, so a gauge without a definition shows
            // empty lists while the preview keeps its last gauge.
            if (currentGauge == null || currentGauge.gaugeDef == null) return;
            // the preview shows a copy with the macros filled in; the variables of edited values are registered anew
            FlightSimGauge shown = currentGauge.Clone();
            try
            {
                // A failure here is ignored, and the clone is still handed to the preview.
                handler.PrepareGaugeAssets(shown);
            }
            catch { }
            GaugeDefinition gd = currentGauge.gaugeDef;

            // The background row gets no event handlers, so it can't be selected, moved or
            // removed; its editor is opened with the Background button.
            if (gd.background != null) elementsPanel.Children.Add(new BackgroundControl(gd.background));
            if (gd.elements != null)
            {
                foreach (Element el in gd.elements)
                {
                    // an element holding only a comment is shown (and edited in place) as a comment line
                    if (el.comment != null && el.Image == null && el.GaugeText == null && el.Input == null)
                    {
                        CommentControl cc = new CommentControl(el);
                        // A deselect clears the field only if it still points at this element, so
                        // deselecting one row does not drop a selection made on another.
                        cc.OnSelect += (ele) => selectedElement = ele;
                        cc.OnDeSelect += (ele) => { if (selectedElement == ele) selectedElement = null; };
                        // The handlers capture gd's list, which ShowGauge rebuilds after each
                        // change, so the captured list stays the one being edited.
                        cc.OnMoveElementUp += (ele) => MoveItem(gd.elements, ele, -1);
                        cc.OnMoveElementDown += (ele) => MoveItem(gd.elements, ele, 1);
                        cc.OnControlDropped += (target, drop) => DropItem(gd.elements, target, drop);
                        elementsPanel.Children.Add(cc);
                        continue;
                    }
                    ElementControl ec = new ElementControl(el);
                    ec.OnSelect += (ele) => selectedElement = ele;
                    ec.OnDeSelect += (ele) => { if (selectedElement == ele) selectedElement = null; };
                    ec.OnMoveElementUp += (ele) => MoveItem(gd.elements, ele, -1);
                    ec.OnMoveElementDown += (ele) => MoveItem(gd.elements, ele, 1);
                    ec.OnControlDropped += (target, drop) => DropItem(gd.elements, target, drop);
                    elementsPanel.Children.Add(ec);
                }
            }
            // Areas from all mouse groups are listed in one flat panel; AreaList finds the group
            // of an area when it is moved.
            foreach (Area a in AllAreas(gd))
            {
                MouseAreaControl mc = new MouseAreaControl(a);
                mc.OnSelect += (area) => selectedArea = area;
                mc.OnDeSelect += (area) => { if (selectedArea == area) selectedArea = null; };
                // The owning list is looked up again each time the event fires, not when the
                // control is built.
                mc.OnMoveElementUp += (area) => MoveItem(AreaList(gd, area), area, -1);
                mc.OnMoveElementDown += (area) => MoveItem(AreaList(gd, area), area, 1);
                mc.OnControlDropped += (target, drop) => DropItem(AreaList(gd, target), target, drop);
                areasPanel.Children.Add(mc);
            }

            if (gd.Visible != null)
            {
                VisibilityControl vc = new VisibilityControl(gd);
                vc.OnSelect += (v) => selectedScript = v;
                vc.OnDeSelect += (v) => { if (selectedScript == v) selectedScript = null; };
                scriptsPanel.Children.Add(vc);
            }
            if (gd.initialize != null)
            {
                // OpenScriptEditor recognizes this part by reference equality with gd.initialize,
                // not by its type.
                InitializeControl ic = new InitializeControl(gd.initialize);
                ic.OnSelect += (u) => selectedScript = u;
                ic.OnDeSelect += (u) => { if (selectedScript == u) selectedScript = null; };
                scriptsPanel.Children.Add(ic);
            }
            if (gd.updates != null)
            {
                foreach (Update u in gd.updates)
                {
                    // Update rows get no move or drop handlers, and macro rows get move handlers
                    // but no drop handler.
                    UpdateControl uc = new UpdateControl(u);
                    uc.OnSelect += (upd) => selectedScript = upd;
                    uc.OnDeSelect += (upd) => { if (selectedScript == upd) selectedScript = null; };
                    scriptsPanel.Children.Add(uc);
                }
            }
            if (gd.macros != null)
            {
                foreach (Macro m in gd.macros)
                {
                    MacroControl mac = new MacroControl(m);
                    mac.OnSelect += (mcr) => selectedScript = mcr;
                    mac.OnDeSelect += (mcr) => { if (selectedScript == mcr) selectedScript = null; };
                    mac.OnMoveElementUp += (mcr) => MoveItem(gd.macros, mcr, -1);
                    mac.OnMoveElementDown += (mcr) => MoveItem(gd.macros, mcr, 1);
                    scriptsPanel.Children.Add(mac);
                }
            }

            if (preview == null)
            {
                // The first preview opens 10 pixels to the right of the editor, with its top edge
                // level with the editor's, and is 240 by 240 unless the background gives a size.
                // For example, an editor with Left 100 and Width 600 puts the preview at x = 710.
                DesktopFipDef def = new DesktopFipDef() { gaugeName = currentGauge.File, xPos = Left + Width + 10, yPos = Top, xSize = 240, ySize = 240 };
                if (gd.background != null && gd.background.Width > 0)
                {
                    def.xSize = gd.background.Width;
                    def.ySize = gd.background.Height;
                }
                preview = new DesktopFIP(-1, def, shown, myImgManager);
                preview.Left = def.xPos;
                preview.Top = def.yPos;
                preview.Width = def.xSize;
                preview.Height = def.ySize;
                preview.Show();
            }
            else
            {
                // Later gauges and later edits reuse the window, which receives a fresh clone each
                // time.
                preview.SetCurrentGauge(shown);
            }
        }

        /// <summary>
        /// Lists only the areas nested one level down, inside each area of each mouse group; the
        /// top-level areas themselves are not listed. For example, one mouse group holding one area
        /// that contains three areas gives three rows.
        /// </summary>
        private static List<Area> AllAreas(GaugeDefinition gd)
        {
            List<Area> list = new List<Area>();
            if (gd.mouses == null) return list;
            foreach (TormeLia.SaitekPanels.XmlConfiguration.Mouse m in gd.mouses)
            {
                if (m.areas == null) continue;
                foreach (Area a in m.areas)
                {
                    if (a.areas != null) list.AddRange(a.areas);
                }
            }
            return list;
        }

        /// <summary>
        /// The list of the mouse group that holds the area (areas move only within their group).
        /// </summary>
        private static List<Area> AreaList(GaugeDefinition gd, Area area)
        {
            // Returns the first nested list that contains the area. If none contains it, a new
            // empty list is returned, and MoveItem and DropItem then do nothing because IndexOf
            // gives -1.
            foreach (TormeLia.SaitekPanels.XmlConfiguration.Mouse m in gd.mouses)
            {
                if (m.areas == null) continue;
                foreach (Area a in m.areas)
                {
                    if (a.areas != null && a.areas.Contains(area)) return a.areas;
                }
            }
            return new List<Area>();
        }

        /// <summary>
        /// Moves an item one place up (-1) or down (1) in its list; the list order is the drawing order.
        /// </summary>
        private void MoveItem<T>(List<T> list, T item, int step)
        {
            int i = list.IndexOf(item);
            // A move past either end does nothing and leaves the lists unrebuilt. For example, in
            // a list of three, index 0 with step -1 is rejected, while index 1 with step 1 is
            // removed and put back at index 2.
            if (i < 0 || i + step < 0 || i + step >= list.Count) return;
            list.RemoveAt(i);
            list.Insert(i + step, item);
            // The rebuild replaces every row and hands the preview the new order.
            ShowGauge();
        }

        /// <summary>
        /// Puts the dragged item before the one it was dropped on.
        /// </summary>
        private void DropItem<T>(List<T> list, T target, T drop)
        {
            // A drop onto itself, or between items that are not both in the list, does nothing.
            if (list.IndexOf(target) < 0 || list.IndexOf(drop) < 0 || list.IndexOf(target) == list.IndexOf(drop)) return;
            list.Remove(drop);
            // The target's index is read again after the removal, so the dragged item lands just
            // before the target from either direction. For example, in [A,B,C], dropping C on A
            // gives [C,A,B], and dropping A on C gives [B,A,C].
            list.Insert(list.IndexOf(target), drop);
            ShowGauge();
        }

        private void bNew_Click(object sender, RoutedEventArgs e)
        {
            NewGaugeDialog dlg = new NewGaugeDialog(myImgManager);
            dlg.Owner = this;
            dlg.OnCreateGauge += (gd) =>
            {
                // The new gauge's file is named after the definition in the user gauge folder, and
                // the path is stored as absolute, so Save writes it there directly.
                FlightSimGauge g = new FlightSimGauge()
                {
                    RootFolder = "Absolute",
                    File = Path.Combine(profile.userGaugesPath, gd.Name + ".xml"),
                    buttons = new List<FlightSimGaugeButton>(),
                    gaugeDef = gd
                };
                if (profile.userGauges != null && profile.userGauges.config != null && profile.userGauges.config.GaugeList != null)
                    profile.userGauges.config.GaugeList.Add(g);
                handler.AddGauge(g);
                cbGauges.Items.Add(g);
                // Selecting the new gauge runs cbGauges_SelectionChanged, which shows it and opens
                // or refreshes the preview.
                cbGauges.SelectedItem = g;
            };
            dlg.ShowDialog();
        }

        private void bBackground_Click(object sender, RoutedEventArgs e)
        {
            if (currentGauge == null || currentGauge.gaugeDef == null) return;
            GaugeDefinition gd = currentGauge.gaugeDef;
            // The empty background is attached before the editor opens, so it stays on the
            // definition even if nothing is applied. Save skips it while its Name is empty.
            if (gd.background == null) gd.background = new Image();
            BackgroundEditor be = new BackgroundEditor(gd.Name, gd.background, myImgManager);
            be.Owner = this;
            be.OnApplyChanges += ShowGauge;
            be.ShowDialog();
        }

        private void bAddImage_Click(object sender, RoutedEventArgs e)
        {
            if (currentGauge == null || currentGauge.gaugeDef == null) return;
            Element el = new Element() { Position = new Position(), Image = new Image() { Name = "" } };
            // The element joins the list before its editor opens, so it stays even if the editor
            // is closed without applying.
            AddElement(el);
            OpenElementEditor(el);
        }

        private void bAddText_Click(object sender, RoutedEventArgs e)
        {
            if (currentGauge == null || currentGauge.gaugeDef == null) return;
            // A new text element starts with default font, size and color and an empty RPN value
            // for the editor to fill.
            Element el = new Element() { Position = new Position(), GaugeText = new GaugeText() { FontFace = "Arial", FontHeight = 20, FontColor = "0xFFFFFF", Value = new Value() { RPN = "" } } };
            AddElement(el);
            OpenElementEditor(el);
        }

        private void bAddComment_Click(object sender, RoutedEventArgs e)
        {
            if (currentGauge == null || currentGauge.gaugeDef == null) return;
            // Only comment is set, so ShowGauge lists this element as a comment line, and the Edit
            // button ignores it.
            AddElement(new Element() { comment = "Comment" });
        }

        private void AddElement(Element el)
        {
            GaugeDefinition gd = currentGauge.gaugeDef;
            if (gd.elements == null) gd.elements = new List<Element>();
            // New elements go to the end of the list, which is the end of the drawing order.
            gd.elements.Add(el);
            ShowGauge();
        }

        private void bEditElement_Click(object sender, RoutedEventArgs e)
        {
            // Comment-only elements are edited in their row, so they open no editor here.
            if (selectedElement != null && (selectedElement.Image != null || selectedElement.GaugeText != null || selectedElement.Input != null)) OpenElementEditor(selectedElement);
        }

        private void OpenElementEditor(Element el)
        {
            Window editor;
            // Input wins over the other kinds. The text editor opens only for an element that has
            // no image, so an element with both an image and text gets the image editor.
            if (el.Input != null)
            {
                InputEditor ie = new InputEditor(el);
                ie.OnApplyChanges += ShowGauge;
                editor = ie;
            }
            else if (el.Image == null && el.GaugeText != null)
            {
                GaugeTextEditor te = new GaugeTextEditor(el);
                te.OnApplyChanges += ShowGauge;
                editor = te;
            }
            else
            {
                ImageEditor ie = new ImageEditor(currentGauge.gaugeDef.Name, el, myImgManager);
                ie.OnApplyChanges += ShowGauge;
                editor = ie;
            }
            editor.Owner = this;
            // The editors are modal, so their apply has changed the definition and rebuilt the
            // view before this method returns.
            editor.ShowDialog();
        }

        private void bRemoveElement_Click(object sender, RoutedEventArgs e)
        {
            if (selectedElement == null || currentGauge.gaugeDef.elements == null) return;
            currentGauge.gaugeDef.elements.Remove(selectedElement);
            ShowGauge();
        }

        private void bAddArea_Click(object sender, RoutedEventArgs e)
        {
            if (currentGauge == null || currentGauge.gaugeDef == null) return;
            GaugeDefinition gd = currentGauge.gaugeDef;
            if (gd.mouses == null) gd.mouses = new List<TormeLia.SaitekPanels.XmlConfiguration.Mouse>();
            // Makes sure the first mouse group has a first area with a nested list, because that
            // nested list is what AllAreas shows and where new areas go.
            if (gd.mouses.Count == 0) gd.mouses.Add(new TormeLia.SaitekPanels.XmlConfiguration.Mouse());
            if (gd.mouses[0].areas == null) gd.mouses[0].areas = new List<Area>();
            if (gd.mouses[0].areas.Count == 0) gd.mouses[0].areas.Add(new Area());
            if (gd.mouses[0].areas[0].areas == null) gd.mouses[0].areas[0].areas = new List<Area>();
            // A new area starts at the default position with a 20 by 20 size and an empty click.
            Area a = new Area() { Position = new Position(), Size = new TormeLia.SaitekPanels.XmlConfiguration.Size() { X = 20, Y = 20 }, Click = new Click() };
            gd.mouses[0].areas[0].areas.Add(a);
            // The lists are rebuilt before the editor opens, so the new area is already listed
            // while it is being edited.
            ShowGauge();
            OpenAreaEditor(a);
        }

        private void bEditArea_Click(object sender, RoutedEventArgs e)
        {
            if (selectedArea != null) OpenAreaEditor(selectedArea);
        }

        private void OpenAreaEditor(Area a)
        {
            MouseAreaEditor me = new MouseAreaEditor(a);
            me.Owner = this;
            me.OnApplyChanges += ShowGauge;
            me.ShowDialog();
        }

        private void bRemoveArea_Click(object sender, RoutedEventArgs e)
        {
            if (selectedArea == null || currentGauge.gaugeDef.mouses == null) return;
            foreach (TormeLia.SaitekPanels.XmlConfiguration.Mouse m in currentGauge.gaugeDef.mouses)
            {
                if (m.areas == null) continue;
                foreach (Area a in m.areas)
                {
                    // The area is removed from every nested list of every group that holds it.
                    if (a.areas != null) a.areas.Remove(selectedArea);
                }
            }
            ShowGauge();
        }

        private void bAddMacro_Click(object sender, RoutedEventArgs e)
        {
            if (currentGauge == null || currentGauge.gaugeDef == null) return;
            // Unlike elements and areas, a new macro or update joins the definition only when its
            // editor applies.
            OpenScriptEditor(new Macro());
        }

        private void bAddUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (currentGauge == null || currentGauge.gaugeDef == null) return;
            OpenScriptEditor(new Update() { Script = "", Frequency = 1 });
        }

        private void bEditScript_Click(object sender, RoutedEventArgs e)
        {
            if (selectedScript != null) OpenScriptEditor(selectedScript);
        }

        /// <summary>
        /// Opens the editor of a macro, update, initialize or visibility part; a new macro or update
        /// joins the gauge's list on its first apply.
        /// </summary>
        private void OpenScriptEditor(object part)
        {
            GaugeDefinition gd = currentGauge.gaugeDef;
            Window editor;
            if (part is Macro m)
            {
                MacroEditor me = new MacroEditor(m);
                // The Contains check keeps a second apply, or an apply on an existing macro, from
                // adding the macro twice.
                me.OnApplyChanges += () => { if (gd.macros == null) gd.macros = new List<Macro>(); if (!gd.macros.Contains(m)) gd.macros.Add(m); ShowGauge(); };
                editor = me;
            }
            else if (part is Visible v)
            {
                VisibilityEditor ve = new VisibilityEditor(v);
                ve.OnApplyChanges += ShowGauge;
                editor = ve;
            }
            else if (part == gd.initialize)
            {
                InitializeEditor ie = new InitializeEditor(gd.initialize);
                ie.OnApplyChanges += ShowGauge;
                editor = ie;
            }
            else
            {
                // Any part that is not a macro, a visibility part or the initialize part is
                // treated as an Update.
                Update u = (Update)part;
                UpdateEditor ue = new UpdateEditor(u);
                ue.OnApplyChanges += () => { if (gd.updates == null) gd.updates = new List<Update>(); if (!gd.updates.Contains(u)) gd.updates.Add(u); ShowGauge(); };
                editor = ue;
            }
            editor.Owner = this;
            editor.ShowDialog();
        }

        private void bRemoveScript_Click(object sender, RoutedEventArgs e)
        {
            if (selectedScript == null) return;
            GaugeDefinition gd = currentGauge.gaugeDef;
            // Only macros and updates can be removed. For a visibility or initialize selection
            // this only rebuilds the lists.
            if (selectedScript is Macro m && gd.macros != null) gd.macros.Remove(m);
            else if (selectedScript is Update u && gd.updates != null) gd.updates.Remove(u);
            ShowGauge();
        }

        /// <summary>
        /// Writes the definition to the gauge's file and each registered picture into "1024".
        /// </summary>
        private void bSave_Click(object sender, RoutedEventArgs e)
        {
            if (currentGauge == null || currentGauge.gaugeDef == null) return;
            GaugeDefinition gd = currentGauge.gaugeDef;
            // A relative gauge is written under its base folder; any other value of RootFolder,
            // including null, uses File as given.
            string file = currentGauge.RootFolder != null && currentGauge.RootFolder.Equals("Relative") ? Path.Combine(currentGauge.baseFolder, currentGauge.File) : currentGauge.File;
            try
            {
                // The definition is written before the pictures, so a failure while copying a
                // picture leaves the new XML on disk and shows the error message.
                File.WriteAllText(file, XmlTools.XmlSerialize(gd));
                string imgFolder = Path.Combine(Path.GetDirectoryName(file), "1024");
                Directory.CreateDirectory(imgFolder);
                // The bitmap returned for an empty name is kept for comparison, and any lookup
                // that returns this same object is skipped.
                Bitmap missing = myImgManager.GetImage(IMAGE_REQUESTER.DESKTOP_FIP, "", "");
                List<string> names = new List<string>();
                if (gd.background != null && !string.IsNullOrEmpty(gd.background.Name)) names.Add(gd.background.Name);
                if (gd.elements != null)
                {
                    foreach (Element el in gd.elements)
                    {
                        // Image names beginning with "(L:" or "RoutePicture" are not copied, and a
                        // name that occurs more than once is written once for each time it occurs.
                        if (el.Image != null && !string.IsNullOrEmpty(el.Image.Name) && !el.Image.Name.StartsWith("(L:") && !el.Image.Name.StartsWith("RoutePicture")) names.Add(el.Image.Name);
                        if (el.MaskImage != null && !string.IsNullOrEmpty(el.MaskImage.Name)) names.Add(el.MaskImage.Name);
                    }
                }
                foreach (string name in names)
                {
                    Bitmap bmp = myImgManager.GetImage(IMAGE_REQUESTER.DESKTOP_FIP, gd.Name, name);
                    if (bmp == null || ReferenceEquals(bmp, missing)) continue;
                    string target = Path.Combine(imgFolder, name);
                    // The picture is saved from a copy. Only a name ending in .bmp, in any case,
                    // is written as BMP; every other name is written as PNG data, whatever its
                    // extension.
                    using (Bitmap copy = new Bitmap(bmp))
                    {
                        copy.Save(target, name.ToLower().EndsWith(".bmp") ? System.Drawing.Imaging.ImageFormat.Bmp : System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
                TimedMessageBox.Show(this, "Saved", 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Could not save the gauge: " + ex.Message);
            }
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void DesktopFIPEditor_Closed(object sender, EventArgs e)
        {
            if (preview != null)
            {
                // The shutdown flag is set before Close, and the field is cleared so that later
                // UpdateWPF calls do nothing.
                preview.shutdown = true;
                preview.Close();
                preview = null;
            }
        }
    }
}
