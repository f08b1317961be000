using System.Windows;
using System.Windows.Controls;

namespace NorteZo.Views
{
    /// <summary>
    /// StartView.xaml 的交互逻辑
    /// </summary>
    public partial class StartView : UserControl
    {
        public StartView(MainWindow mainWindow)
        {
            InitializeComponent();
            Loaded += StartView_Loaded;
        }

        private void StartView_Loaded(object sender, RoutedEventArgs e)
        {
            // The "Load" state is entered on every load, with transitions animated.
            VisualStateManager.GoToElementState(grd, "Load", true);
        }
    }
}
