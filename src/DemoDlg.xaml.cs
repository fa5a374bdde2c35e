using System.Windows;
using System.Windows.Controls;
namespace Synth
{
    /// <summary>
    /// Interaction logic for DemoDlg.xaml
    /// </summary>
    public partial class DemoDlg : Window
    {
        /// <summary>
        /// Information-only window with no controls or result field, so nothing is read back after
        /// it closes.
        /// </summary>
        public DemoDlg()
        {
            InitializeComponent();
        }
    }
}
