/*
 * A help and information window whose buttons open a web page, start a mail draft, run a
 * registration dialog or close it. On load it shrinks to fit the screen's work area if needed and
 * takes its font size from Window1.
 */
using System.Windows;
using System.Diagnostics;

namespace Synth
{
    public partial class HelpEin : Window
    {
        public HelpEin()
        {
            InitializeComponent();

        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {

           
        }

        private void bInfo_Click(object sender, RoutedEventArgs e)
        {
           
                Process.Start("https://info.example/");
            
        }

        private void bOK_Click(object sender, RoutedEventArgs e)
        {
            
                this.Close();
            
        }

        private void image1_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            double breit, hoch, ww, hh;
            
            System.Windows.Rect arbeit = SystemParameters.WorkArea;
            breit = arbeit.Width;
            hoch = SystemParameters.WorkArea.Height;
            ww = this.ActualWidth;
            hh = this.ActualHeight;

            // If either side exceeds the work area, both are set to the work area minus 10 and the
            // window moves to the top-left corner; a 1200×900 window on a 1920×1040 area stays as
            // it is.
            if (ww > breit || hh > hoch)
            {
                this.Width = breit - 10;
                this.Height = hoch - 10;
                this.Top = 0;
                this.Left = 0;

                this.UpdateLayout();
            }
          


            this.FontSize = Window1.Size12;
        }

        private void btReg_Click(object sender, RoutedEventArgs e)
        {
           RegisterDlg reg = new RegisterDlg();
           reg.Visibility = Visibility.Visible;
           reg.ShowDialog();
           if (reg.OK == 1)
           {
               Window1.Copyright=Window1.User = reg.User;
           }
        }

        private void btKontakt_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("mailto:support@mail.example?subject=Anfrage Keyboard");
        }
    }
}
