/*
 * A page for choosing the install mode: one button starts a full install at once into
 * Helper.InstallFolder, and the other opens the path selection page.
 */
using PropertyChanged;
using NorteZo.Views;
using System.Windows;
using System.Windows.Controls;

namespace NorteZo.Views
{
    /// <summary>
    /// SelectModeView.xaml 的交互逻辑
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class SelectModeView : UserControl
    {
        public SelectModeView()
        {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// Read once when the view is created.
        /// </summary>
        public string OldInstallPath { get; } = Helper.InstallFolder;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var roundView = new RoundView();
            Helper.MainV.Page = roundView;

            // Not awaited. StartInstall's own continuation shows any failure, and a desktop
            // shortcut is created.
            roundView.StartInstall(true, true);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Helper.MainV.Page = new SelectPathView();
        }
    }
}
