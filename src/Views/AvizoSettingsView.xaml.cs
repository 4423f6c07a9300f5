/*
 * Settings-tab view that loads its markup on construction; the plugin assigns its view model.
 */
using System.Windows.Controls;

namespace Maps.AvizoBridge.Plugin.Views
{
    public partial class AvizoSettingsView : UserControl
    {
        public AvizoSettingsView()
        {
            this.InitializeComponent();
        }
    }
}
