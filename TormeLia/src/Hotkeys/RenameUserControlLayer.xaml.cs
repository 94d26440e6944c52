/*
 * Dialog that sets or clears the label of one control layer of an AircraftConfiguration. On Loaded
 * it adds the layer number to the title, shows any existing label and paints the preview rectangle
 * with that layer's border brush from ControlLayerList.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace TormeLia.Hotkeys {
    /// <summary>
    /// Logique d'interaction pour RenameUserControlLayer.xaml
    /// </summary>
    public partial class RenameUserControlLayer : Window {
        AircraftConfiguration myCfg;
        int currentLayer;

        public RenameUserControlLayer(AircraftConfiguration cfg, int layerNumber) {
            InitializeComponent();
            myCfg = cfg;
            currentLayer = layerNumber;
            this.Loaded += RenameUserControlLayer_Loaded;
        }


        private void RenameUserControlLayer_Loaded(object sender, RoutedEventArgs e) {
            this.Title += " " + currentLayer;
            var oldLabel = myCfg.GetLayerLabel(currentLayer);
            // A null label means none is stored, and the box is then left as it is.
            if (oldLabel != null) { tbLabel.Text = oldLabel; }
            reLayer.Stroke = ControlLayerList.ControlLayers[currentLayer].border;
            reLayer.Fill = ControlLayerList.ControlLayers[currentLayer].border;
        }

        /// <summary>
        /// Removes the label from the configuration at once, so closing afterwards with bClose does
        /// not undo it.
        /// </summary>
        private void BClearLabel_Click(object sender, RoutedEventArgs e) {
            tbLabel.Text = "";
            myCfg.RemoveLabel(currentLayer);
        }

        /// <summary>
        /// Stores the text even when it is empty, then closes. bClose closes without storing.
        /// </summary>
        private void bApply_Click(object sender, RoutedEventArgs e) {
            myCfg.AddUpdateLabel(currentLayer, tbLabel.Text);
            this.Close();
        }

        private void bClose_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
        /// <summary>
        /// Layer 0 gets a fixed color brush instead of its ControlLayers entry, whereas the Loaded
        /// handler uses the list entry for every layer, including 0.
        /// </summary>
        public void LayerChange() {
            if (currentLayer == 0) {
                reLayer.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3d3d3d"));
                reLayer.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3d3d3d"));
            } else {
                reLayer.Stroke = ControlLayerList.ControlLayers[currentLayer].border;
                reLayer.Fill = ControlLayerList.ControlLayers[currentLayer].border;
            }
        }
    }
}
