/*
 * Shows the text in Message through bindings on itself and ends the application when its button is
 * clicked.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace NorteZo.Views
{
    /// <summary>
    /// ErrorView.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorView : UserControl, INotifyPropertyChanged
    {
        public ErrorView()
        {
            InitializeComponent();
            DataContext = this;
        }
        public string Message { get; set;}

        public event PropertyChangedEventHandler PropertyChanged;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole application, not just this view.
            Application.Current.Shutdown();
        }
    }
}
