/*
 * Code-behind that loads the control's XAML markup when it is constructed.
 */
using System.Windows.Controls;

namespace Maps.AvizoBridge.Plugin.Views
{
    public partial class AvizoIconControl : UserControl
    {
        public AvizoIconControl()
        {
            this.InitializeComponent();
        }
    }
}
