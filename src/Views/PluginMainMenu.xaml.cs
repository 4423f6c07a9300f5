/*
 * Menu that loads its markup on construction; the plugin creates one for each menu-bar request,
 * bound to a shared view model.
 */
using Maps.AvizoBridge.Plugin.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Maps.AvizoBridge.Plugin.Views
{
    /// <summary>
    /// Interaction logic for PluginMainMenu.xaml
    /// </summary>
    public partial class PluginMainMenu : Menu
    {
        public PluginMainMenu()
        {
            InitializeComponent();
        }
    }
}
