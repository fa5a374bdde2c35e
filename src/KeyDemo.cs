namespace Synth
{
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;

    public partial class KeyDemo : Window
    {
       
        /// <summary>
        /// Has no behaviour of its own; its XAML holds the demo notice.
        /// </summary>
        public KeyDemo()
        {
            this.InitializeComponent();
        }

       
    }
}
