/*
 * Runs the install or update flow on a background task and shows its progress through properties
 * the XAML binds to, since the control is its own data context. A full install sets a machine
 * environment variable, installs the WebView2 runtime if it is absent, installs the package, and
 * registers shortcuts, menus and the uninstall entry. An update only reinstalls the package. Both
 * paths then launch the installed executable and kill this process. Failures go to OnError, which
 * swaps the main page for an ErrorView.
 */
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using UACHelper;

namespace NorteZo.Views
{
    /// <summary>
    /// RoundView.xaml 的交互逻辑
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class RoundView : UserControl
    {
        public RoundView()
        {
            InitializeComponent();
            // The control binds to itself, and the woven change notification lets background-task
            // assignments to these properties update the view.
            DataContext = this;
            Loaded += RoundView_Loaded;
        }

        public Visibility ProgressVisibility { get; set; } = Visibility.Collapsed;

        public Visibility OverVisibility { get; set; } = Visibility.Visible;

        public ComponentResourceKey Icon { get; set; } = RoundIcon.RoundIcon1Key;

        public string BigText { get; set; } = "提效10倍、省钱5倍";

        public string SmallText { get; set; } = "直接拖入，手动/第三方软件/批量导入";

        public string ProgressMessage { get; set; }

        public int ProgressValue { get; set; }

        private async void RoundView_Loaded(object sender, RoutedEventArgs e)
        {
            // Plays the "Load" state on grd, then "Run" after 500 ms.
            VisualStateManager.GoToElementState(grd, "Load", true);
            await Task.Delay(500);
            VisualStateManager.GoToElementState(grd, "Run", true);
        }

        //匹配必要的运行库
        public IEnumerable<KeyValuePair<string, string>> GetMissRuntime(IEnumerable<KeyValuePair<string, string>> runtimes)
        {
            // This is an iterator, so the command runs only when enumeration starts, and again on
            // each enumeration. Contains is a substring test on the whole output: a key matches if
            // it appears anywhere in the listing. Pairs are yielded unchanged.
            var netInstallRuntimes = CmdHelper.RunCmd("dotnet --list-runtimes");
            foreach (var runtime in runtimes)
            {
                //若未安装 返回软件需要的 dotnet runtime版本
                if (!netInstallRuntimes.Contains(runtime.Key))
                    yield return runtime;
            }
        }

        //开始安装
        public Task StartInstall(bool isInstall, bool isCreatDesktopLink = true)
        {
            // The returned task is the continuation task, so it ends when OnError's async lambda
            // returns its task. It does not wait for the error page.
            return Task.Run(async () =>
            {
                //安装
                if (isInstall)
                {
                    BigText = "正在为您安装青云库";
                    ProgressMessage = "正在检查系统设置";
                    //判断是否要设置系统变量
                    string systemRoot = Helper.InstallFolder.EndsWith(@"\") ? Helper.InstallFolder.Remove(Helper.InstallFolder.Length - 1) : Helper.InstallFolder;
                    // Compares case-insensitively after trimming the stored value. A trailing
                    // backslash was removed from the folder first, so "C:\App\" and "C:\App" count
                    // as equal. The variable is written only when they differ.
                    if ((Environment.GetEnvironmentVariable("NorteZo", EnvironmentVariableTarget.Machine)?.Trim().ToLower()) != systemRoot.ToLower())
                    {
                        ProgressMessage = "正在设置系统变量";
                        Environment.SetEnvironmentVariable("NorteZo", systemRoot, EnvironmentVariableTarget.Machine);
                    }

                    var webViewVersion = Helper.GetWebViewVersion();
                    //安装webview2
                    if (string.IsNullOrEmpty(webViewVersion))
                    {
                        ProgressMessage = "正在安装Web组件";
                        // The installer is saved in the temp folder under the last segment of its
                        // URL.
                        var fileName = Path.Combine(Path.GetTempPath(), Path.GetFileName(Helper.VersionInfo.WebViewUrl));
                        ProgressVisibility = System.Windows.Visibility.Visible;
                        await Helper.ExDownFileAsync(Helper.VersionInfo.WebViewUrl, fileName, (m, v, p) =>
                        {
                            ProgressValue = p;
                        });
                        ProgressVisibility = Visibility.Collapsed;
                        // Waits for the silent installer to exit before deleting the file. Errors
                        // from the delete are ignored.
                        using var process = Process.Start(fileName, "/silent /install");
                        process.WaitForExit();
                        try
                        {
                            File.Delete(fileName);
                        }
                        catch
                        { }
                    }

                    //安装
                    ProgressMessage = "正在安装主程序";
                    await InstallMainExe();

                    //创建桌面图标
                    if (isCreatDesktopLink)
                    {
                        ProgressMessage = "正在创建桌面快捷方式";
                        Helper.CreateDesktopShortcut(Helper.QingMoExePath);
                    }
                    //注册系统菜单
                    ProgressMessage = "正在注册开始菜单";
                    Helper.RegistryStartMenu("青云库", Helper.QingMoExePath, "青云库");
                    // The repair entry points to an executable under local application data, not
                    // to the install folder.
                    Helper.RegistryStartMenu("修复", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QingYun", "NorteZo.exe"), "青云库");
                    Helper.RegistryStartMenu("卸载", Path.Combine(Helper.InstallFolder, "UnInstall.exe"), "青云库");

                    //注册进信息列表
                    ProgressMessage = "正在注册程序";
                    Helper.Registry(Helper.QingMoExePath, Path.Combine(Helper.InstallFolder, "UnInstall.exe"), Helper.VersionInfo.Version, "NorteZo", "CyveZo");

                    //注册右击菜单
                    ProgressMessage = "正在注册右键菜单";
                    RightMenuHelper.RegistryRightMenu(Helper.QingMoExePath);

                    ProgressMessage = "安装完成,正在启动程序";
                }
                //更新
                else
                {
                    BigText = "正在为您更新青云库";
                    await InstallMainExe();
                    ProgressMessage = "更新完成,正在启动程序";
                }

                Icon = RoundIcon.RoundIcon5Key;//成功图标
                OverVisibility = Visibility.Collapsed;

                // Makes up to three launch attempts, each only if the previous one throws:
                // StartLimited, then explorer.exe with the quoted path, then a direct start. If
                // all fail, nothing is reported.
                try
                {
                    UACHelper.UACHelper.StartLimited(new ProcessStartInfo(Helper.QingMoExePath));
                }
                catch
                {
                    try
                    {
                        Process.Start("explorer.exe", "\"" + Helper.QingMoExePath + "\"");
                    }
                    catch
                    {
                        try
                        {
                            Process.Start(Helper.QingMoExePath);
                        }
                        catch
                        {
                        }
                    }
                }

                // Ends the installer even if no launch succeeded, so the continuation only does
                // work when an exception came earlier.
                Process.GetCurrentProcess().Kill();

            }).ContinueWith(async x =>
            {
                await OnError(x);
            });
        }

        public async Task OnError(Task x)
        {
            // Succeeded tasks are ignored.
            if (x.IsFaulted || x.IsCanceled)
            {
                // The continuation runs on a pool thread, so UI work goes through
                // Dispatcher.Invoke. The 400 ms delay lets the "UnLoad" animation play before the
                // page changes.
                Dispatcher.Invoke(() => VisualStateManager.GoToElementState(grd, "UnLoad", true));
                await Task.Delay(400);
                //Show Error
                Dispatcher.Invoke(() =>
                {
                    var errorView = new ErrorView();
                    Helper.MainV.Page = errorView;
                    // Task exceptions come wrapped in an AggregateException, so the inner
                    // exception's message is preferred, falling back to the outer one.
                    errorView.Message = x.Exception?.InnerException?.Message ?? x.Exception?.Message;
                });
            }
        }

        //安装包数据
        private async Task InstallMainExe()
        {
            ProgressMessage = "正在下载安装包";
            //干掉进程
            Process.GetProcessesByName("QingMo").ToList().ForEach(x => x.Kill());
            ProgressVisibility = System.Windows.Visibility.Visible;
            ProgressValue = 0;
            // The whole package is downloaded into memory as a byte array and then extracted from
            // a MemoryStream. The progress bar is reset to 0 between phases so the same bar shows
            // download and then extraction.
            var res = await Helper.ExDownloadBytesAsync(Helper.VersionInfo.UpdateUrl, (m, v, p) =>
            {
                ProgressValue = p;
            });
            ProgressMessage = "正在解压安装包";
            ProgressValue = 0;

            //把res 解压 到 安装目录
            using (var stream = new MemoryStream(res))
            {
                Helper.Extract(stream, Helper.InstallFolder, p => ProgressValue = p);
            }
            ProgressMessage = "解压完成";
            ProgressVisibility = System.Windows.Visibility.Collapsed;
        }
    }
}
