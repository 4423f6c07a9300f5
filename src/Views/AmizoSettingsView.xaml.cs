using System.Windows.Controls;

namespace Maps.AvizoBridge.Plugin.Views
{
    public partial class AmizoSettingsView : UserControl
    {
        /// <summary>
        /// Creates the settings view from its XAML.
        /// </summary>
        public AmizoSettingsView()
        {
            this.InitializeComponent();
        }
    }
}
