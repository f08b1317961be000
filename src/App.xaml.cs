/*
 * Starts the application: when the process lacks administrator rights it relaunches itself
 * elevated with the same arguments and ends, otherwise it saves the arguments and sets certificate
 * checking before normal startup.
 */
using System.Windows;
using SevenZip;
using System.Net;
using System.Windows.Interop;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Timers;
using System.Linq;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Threading;
namespace NorteZo
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            //请求管理员权限
            if (!UACHelper.UACHelper.IsElevated) //如果权限不够
            {
                var path = Process.GetCurrentProcess().MainModule.FileName; //获取路径
                UACHelper.UACHelper.StartElevated(new ProcessStartInfo(path, string.Join(" ", e.Args)) { UseShellExecute = true }); //修改权限并重启
                // Kill ends this unelevated copy at once, so only the elevated one goes on instead
                // of both running the startup below.
                Process.GetCurrentProcess().Kill(); //结束
            }

            Helper.Args = e.Args; //保存

            // A server certificate passes only when SslPolicyErrors is None.
            ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };

            base.OnStartup(e);
        }
    }
}
