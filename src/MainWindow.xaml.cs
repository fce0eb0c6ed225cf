/*
 * Main window code-behind; its constructor only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;


namespace PSCreateDefaultProfile
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
