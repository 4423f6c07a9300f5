using System.Windows.Controls;

namespace Maps.AvizoBridge.Plugin.Views
{
    /// <summary>
    /// Interaction logic for AvizoLayerContextMenu.xaml
    /// </summary>
    public partial class AvizoLayerContextMenu : Menu
    {
        /// <summary>
        /// Creates the layer context menu from its XAML.
        /// </summary>
        public AvizoLayerContextMenu()
        {
            InitializeComponent();
        }
    }
}
