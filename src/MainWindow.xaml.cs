/*
 * Starts on a StartView and, once loaded, downloads a version file from the update server and
 * picks the next page from it. With an "Update" or "Overlap" first argument it starts a RoundView
 * install for the folder in the second argument. Otherwise it looks up the machine-level NorteZo
 * variable and opens SelectModeView for an existing folder or SelectPathView if there is none.
 * Each switch first plays StartView's "UnLoad" state and waits 400 ms, and any exception replaces
 * the page with an ErrorView.
 */
using NorteZo.Models;
using NorteZo.Views;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace NorteZo
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        private static void DeleteFile(string fileName)
        {
            // Nothing happens when the file is missing or its name contains a double quote or
            // percent sign, since either would change how cmd reads the quoted path.
            if (!File.Exists(fileName)) return;
            if (fileName.IndexOfAny(new[] { '"', '%' }) >= 0) return;
            // Pinging localhost three times gives a delay of about two seconds before the forced,
            // quiet DEL runs in the separate cmd process, so the delete happens after this method
            // has returned.
            var info = new ProcessStartInfo("cmd.exe", @"/c ping 127.1 -n 3 >nul&DEL /f /q " + '\"' + fileName + '\"')
            {
                WindowStyle = ProcessWindowStyle.Normal,
                CreateNoWindow = true
            };
            Process.Start(info);
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

        }
        public MainWindow()
        {
            InitializeComponent();
            DataContext = this;
            // Publishes this window through a static field on Helper so other code can reach it.
            Helper.MainV = this;
            StartV = new StartView(this);
            Page = StartV;
            // Init waits for Loaded, so it runs after the window and StartView exist.
            Loaded += MainWindow_Loaded;
        }
        public UIElement Page { get; set; }
        public StartView StartV { get; }
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await Init();
            }catch(Exception e2)
            {
                // The unload animation is played only while StartView is still the page; a failure
                // after a switch goes straight to the error view.
                if (Page == StartV)
                {
                    Dispatcher.Invoke(new Func<bool>(() =>
                    {
                        return VisualStateManager.GoToElementState(StartV.grd, "UnLoad", true);
                    }));
                    // The 400 ms wait lets the "UnLoad" transition play before the page is
                    // replaced.
                    await Task.Delay(400);
                }
                var errorView = new ErrorView();
                this.Page = errorView;
                errorView.Message = e2.Message + "\n" + e2.StackTrace;
            }
        }
        private async Task Init()
        {
            VersionInfo info = null;
            string jsonTxt = "";
            #region 获取更新信息
            try
            {
                jsonTxt = Helper.webClient.DownloadString("https://updates.example/client/clientversion.txt");
            }
            catch
            {
                // Any download failure is rethrown as one network message, so the original
                // exception text is not shown.
                throw new Exception("无法获取更新，请检查您的网络");
            }
            // An empty response or JSON that deserializes to null throws, which sends the window
            // to the error view.
            if (!string.IsNullOrEmpty(jsonTxt) && (info = Newtonsoft.Json.JsonConvert.DeserializeObject<VersionInfo>(jsonTxt))!=null)
            {
                Helper.VersionInfo = info;
                // When the first argument is "Update" or "Overlap", a second argument must exist;
                // with only one, Args[1] throws and the error view is shown. Any other first
                // argument leaves StartView on screen.
                if(Helper.Args.Count() > 0)
                        {
                        if (Helper.Args[0] == "Update")
                        {
                            Helper.InstallFolder = Helper.Args[1];
                            Dispatcher.Invoke(new Func<bool>(() =>
                            {
                                return VisualStateManager.GoToElementState(StartV.grd, "UnLoad", true);
                            }));
                            await Task.Delay(400);
                            var roundView = new RoundView();
                            Page = roundView;
                            roundView.StartInstall(false);
                        }
                        else if (Helper.Args[0] == "Overlap")
                        {
                            Helper.InstallFolder = Helper.Args[1];
                            Dispatcher.Invoke(new Func<bool>(() =>
                            {
                                return VisualStateManager.GoToElementState(StartV.grd, "UnLoad", true);
                            }));
                            await Task.Delay(400);
                            var roundView = new RoundView();
                            Page = roundView;
                            roundView.StartInstall(true);
                        }

                    }
                else
                {
                    // Read from the machine-level environment, not the user's, and used only when
                    // it names a folder that still exists.
                    var folder = Environment.GetEnvironmentVariable("NorteZo", EnvironmentVariableTarget.Machine);
                    if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                    {
                        Helper.InstallFolder = folder;
                        Dispatcher.Invoke(new Func<bool>(() =>
                        {
                            return VisualStateManager.GoToElementState(StartV.grd, "UnLoad", true);
                        }));
                        await Task.Delay(400);
                        Page = new SelectModeView();
                    }
                    else
                    {
                        Dispatcher.Invoke(new Func<bool>(() =>
                        {
                            return VisualStateManager.GoToElementState(StartV.grd, "UnLoad", true);
                        }));
                        await Task.Delay(400);
                        Page = new SelectPathView();
                    }

                }
            }
            else
            {
                throw new Exception("无法获取更新信息");
            }
            #endregion
        }

        

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
