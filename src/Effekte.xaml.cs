using System.Windows;
using System.Windows.Controls;

namespace Synth
{
    /// <summary>
    /// Interaction logic for Effekte.xaml
    /// </summary>
    public partial class Effekte : Window
    {
        /// <summary>
        /// This window holds no controls and no logic of its own.
        /// </summary>
        public Effekte()
        {
            InitializeComponent();
        }
    }
}
