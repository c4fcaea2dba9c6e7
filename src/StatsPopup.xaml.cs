/*
 * A popup that only loads its XAML-defined content, with no extra code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace talnelor
{
    /// <summary>
    /// Interaction logic for StatsPopup.xaml
    /// </summary>
    public partial class StatsPopup : Popup
    {
        public StatsPopup()
        {
            InitializeComponent();
        }
    }
}
