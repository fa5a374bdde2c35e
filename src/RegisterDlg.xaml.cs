// Registrierungsdialog. Dieses Programm enthält keine Prüfung eines Codes: der Dialog lehnt
// jeden Code ab und setzt OK nie auf 1, die Demo-Grenzen bleiben in Kraft.
using System.Windows;

namespace Synth
{
    /// <summary>
    /// Interaction logic for RegisterDlg.xaml
    /// </summary>
    public partial class RegisterDlg : Window
    {
        /// <summary>
        /// Bleibt 0: kein Code wird angenommen.
        /// </summary>
        public int OK;
        public string User = "";

        public RegisterDlg()
        {
            InitializeComponent();
        }

        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            User = txName.Text;
            MessageBox.Show("Der Code ist ungültig.", "Registrierung");
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
