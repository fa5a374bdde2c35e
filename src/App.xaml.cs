using System.Windows;
using System.Windows.Controls;



namespace Synth{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application{
        protected override void OnStartup(StartupEventArgs e){
            base.OnStartup(e);
            MainWindow = new Window1();
            MainWindow.Show();
        }
    }
}
