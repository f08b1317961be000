using Microsoft.WindowsAPICodePack.Dialogs;
using PropertyChanged;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace NorteZo.Views
{
    /// <summary>
    /// SelectPathView.xaml 的交互逻辑
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class SelectPathView : UserControl
    {
        public SelectPathView()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties; the injected
            // change notification lets a path picked in the dialog reach the bound box.
            DataContext = this;
        }

        public string InstallPath { get; set; } = Helper.InstallFolder;

        public bool IsCreatDesktopLink { get; set; } = true;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // An empty path stops here, before any folder is created.
            if (string.IsNullOrWhiteSpace(InstallPath))
            {
                MessageBox.Show("请选择安装位置");
                return;
            }
            // A folder that does not exist yet is created, so a new folder name is accepted.
            try
            {
                // A failure here is ignored, because the write check below decides whether the
                // path is usable.
                Directory.CreateDirectory(InstallPath);
            }
            catch
            {
            }
            if (!Helper.IsDirectoryWritable(InstallPath))
            {
                MessageBox.Show("无法写入该文件夹，请重新选择");
                return;
            }

            // Only a path that passed the write check is stored.
            Helper.InstallFolder = InstallPath;
            var roundView = new RoundView();
            Helper.MainV.Page = roundView;

            roundView.StartInstall(true, IsCreatDesktopLink);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var dialog = new CommonOpenFileDialog { IsFolderPicker = true };
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                InstallPath = dialog.FileName;
        }
    }
}
