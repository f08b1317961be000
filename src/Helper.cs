/*
 * Static setup routines for a client program: relaunching with administrator rights, writing
 * shortcuts, a URL protocol, an uninstall entry and a machine environment variable, unpacking a 7z
 * archive through a bundled native library, downloading with progress, and detecting missing
 * runtimes. State is shared through static properties. Setting InstallFolder also sets
 * QingMoExePath, MissRuntimes and WebViewVersion drive the Has* flags, and the single webClient
 * instance serves every file download. Writes to HKLM, HKCR, the all-users Start menu and machine
 * variables need elevation, which TryRunUAC obtains by relaunching the process.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using NorteZo.Models;
using NorteZo.Properties;
using SevenZip;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Handlers;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using IWshRuntimeLibrary;
using File = System.IO.File;

namespace NorteZo
{
    public class Helper
    {
        /// <summary>
        /// 静态的主窗口
        /// </summary>
        public static MainWindow MainV { get; set; }
        public static VersionInfo VersionInfo { get; set; }

        public static string QingMoExePath { get; set; }

        private static string installFolder;
        /// <summary>
        /// Setting the folder also sets the executable path: C:\App gives C:\App\QingMo.exe. A null
        /// value makes Path.Combine throw.
        /// </summary>
        public static string InstallFolder
        {
            get => installFolder;
            set
            {
                installFolder = value;
                QingMoExePath = Path.Combine(value, "QingMo.exe");
            }
        }

        /// <summary>
        /// 检测当前程序是否已超级管理员身份运行 如果没有自动重新打开并请求管理员权限
        /// </summary>
        public static void TryRunUAC(string[] args)
        {
            // IsInRole checks the current token, so an administrator account that is not elevated
            // under UAC still takes the relaunch path. When the process is already elevated, the
            // method returns with no effect.
            WindowsPrincipal princ = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            if (!princ.IsInRole(WindowsBuiltInRole.Administrator))
            {
                try
                {

                    string cmd = Process.GetCurrentProcess().MainModule.FileName;

                    RunCmdUAC(cmd);

                }
                catch
                {
                    //退出，无需继续执行
                }
                // Runs whether or not the elevated copy started (for example, when the prompt is
                // declined), so the unelevated instance never keeps running.
                Process.GetCurrentProcess().Kill();
            }


            void RunCmdUAC(String cmd)
            {
                //以管理员身份重新启动程序
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = cmd;
                // Each original argument is quoted on its own so that spaces and quotes survive
                // being passed on to the new process.
                psi.Arguments = string.Join(" ", args.Select(QuoteArgument));
                psi.Verb = "runas";
                psi.UseShellExecute = true;
                Process p = new Process();
                p.StartInfo = psi;//调用的应用程序和命令行参数
                p.Start();//启动
            }

            string QuoteArgument(string arg)
            {
                // A run of backslashes before a quote is doubled and the quote is escaped, so one
                // backslash followed by a quote becomes three backslashes and a quote. A null
                // argument becomes an empty quoted argument.
                var escaped = Regex.Replace(arg ?? string.Empty, @"(\\*)""", @"$1$1\""");
                // Trailing backslashes are doubled because a closing quote follows them: C:\dir\
                // is passed as "C:\dir\\", which is parsed back as C:\dir\.
                escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
                return "\"" + escaped + "\"";
            }
        }

        /// <summary>
        /// 判断文件夹是否可以写入
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        public static bool IsDirectoryWritable(string dirPath)
        {
            try
            {
                // Buffer size 1 and DeleteOnClose make the probe file disappear when it is
                // disposed, so nothing is left behind. Any exception, such as a missing folder or
                // denied access, gives false.
                using (FileStream fs = File.Create(Path.Combine(dirPath, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                { }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 创建桌面快捷方式
        /// </summary>
        /// <param name="exePath"></param>
        /// <returns></returns>
        public static bool CreateDesktopShortcut(string exePath)
        {
            try
            {
                string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                string shortcutPath = Path.Combine(desktopFolder, "青云库.lnk");

                WshShell shell = new WshShell();
                // CreateShortcut loads an existing .lnk at that path, so the check below skips
                // rewriting a shortcut that already points at exePath.
                var shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);

                if (shortcut.TargetPath != exePath)
                {
                    shortcut.TargetPath = exePath;
                    shortcut.WorkingDirectory = Path.GetDirectoryName(exePath);
                    shortcut.WindowStyle = 1;
                    shortcut.Description = "NorteZo客户端";
                    shortcut.IconLocation = exePath;
                    shortcut.Arguments = "";
                    shortcut.Save();
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 注册Url协议
        /// </summary>
        /// <param name="path"></param>
        /// <param name="name"></param>
        /// <param name="title"></param>
        public static void RegistryUrl(string path, string name = "NorteZo", string title = "青云库")
        {
            // Keys are created when missing and their values are overwritten, so calling this
            // again only refreshes the registration.
            using (var regKey = Microsoft.Win32.Registry.ClassesRoot)
            {
                using (var key = regKey.CreateSubKey(name))
                {
                    // The default value is the display title. The empty URL Protocol value is what
                    // makes the key act as a URL scheme named by name.
                    key.SetValue("", title);
                    key.SetValue("URL Protocol", "");
                    using (var key2 = key.CreateSubKey(@"DefaultIcon"))
                    {
                        key2.SetValue("", path);
                    }
                    using (var key2 = key.CreateSubKey(@"shell\open\command"))
                    {
                        // %1 receives the whole link. It is quoted so that spaces inside it
                        // survive.
                        key2.SetValue("", $"\"{path}\" \"%1\"");
                    }
                }
            }
        }

        /// <summary>
        /// 将程序注册到开始菜单
        /// </summary>
        /// <param name="exeTitle"></param>
        /// <param name="exePath"></param>
        public static void RegistryStartMenu(string exeTitle, string exePath, string dirName = "青云库")
        {
            // CommonStartMenu is the all-users menu, so this needs write access there. The
            // shortcut is rewritten on every call.
            string startMenuFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);

            string shortcutFolder = Path.Combine(startMenuFolder, "Programs", dirName);

            if (!Directory.Exists(shortcutFolder))
                Directory.CreateDirectory(shortcutFolder);

            string shortcutPath = Path.Combine(shortcutFolder, exeTitle + ".lnk");

            WshShell shell = new WshShell();
            var shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);

            shortcut.Description = "青云库";
            shortcut.IconLocation = exePath;
            shortcut.TargetPath = exePath;
            shortcut.Save();
        }

        public static void Registry(string exePath, string unexePath, string version, string displayName = "NorteZo", string publisher = "CyveZo")
        {
            var data = new Dictionary<string, string>();
            data.Add("DisplayIcon", exePath);//程序的启动图标
            data.Add("DisplayName", displayName);//应用程序的显示名称
            data.Add("Publisher", publisher);//软件的发行者
            data.Add("InstallLocation", exePath);//程序的安装路径
            data.Add("UninstallString", unexePath);//程序的卸载程序
            data.Add("DisplayVersion", version);//显示的版本号


            // Choosing the view by OS bitness makes a 32-bit process on a 64-bit system write to
            // the 64-bit Uninstall key rather than the redirected one.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                // displayName is also the subkey name, so a second registration with the same name
                // overwrites the earlier values.
                using (var subkey = key.CreateSubKey($@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{displayName}"))
                {
                    foreach (var dat in data)
                    {
                        subkey.SetValue(dat.Key, dat.Value);
                    }
                }
            }
        }


        /// <summary>
        /// 解压压缩包
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static void Extract(Stream stream, string outFullPath, Action<int> progress = null)
        {
            // The native library is written from resources to a fixed temp file on every call and
            // registered with SevenZipBase before any extractor is created.
            var temp = Path.Combine(Path.GetTempPath(), "NorteZoTemp7z64.dll");

            File.WriteAllBytes(temp, Resources._7z64);

            SevenZipBase.SetLibraryPath(temp);

            // 创建一个SevenZipExtractor对象
            using (var extractor = new SevenZipExtractor(stream))
            {
                extractor.PreserveDirectoryStructure = true;

                // PercentDone is cast to int, so the callback receives whole percentages.
                extractor.Extracting += delegate (object s, ProgressEventArgs e)
                {
                    progress?.Invoke((int)e.PercentDone);
                };

                extractor.ExtractArchive(outFullPath);
            }

            // Removing the temp library is best effort; a failure is ignored.
            try
            {
                File.Delete(temp);
            }
            catch
            {
            }
        }

        /// <summary>
        /// WebClient实例
        /// </summary>
        public static WebClient webClient = new WebClient();


        /// <summary>
        /// 异步下载文件 并回报进度
        /// </summary>
        /// <param name="address">文件地址</param>
        /// <param name="saveFileName">保存到本地</param>
        /// <param name="progressAction">回调函数 无需调用update</param>
        /// <returns></returns>
        public static Task ExDownFileAsync(string address, string saveFileName, Action<string, string, int> progressAction)
        {
            void download_ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
            {
                // Sizes are formatted by HumanReadableFilesize. The percentage comes unchanged
                // from WebClient.
                progressAction?.Invoke(HumanReadableFilesize(e.TotalBytesToReceive), HumanReadableFilesize(e.BytesReceived),
                    e.ProgressPercentage);
            }

            webClient.DownloadProgressChanged += download_ProgressChanged;

            // The continuation first detaches the handler, then rethrows any download error
            // through GetResult, so the returned task faults exactly when the download failed.
            return webClient.DownloadFileTaskAsync(address, saveFileName).ContinueWith(x =>
            {
                webClient.DownloadProgressChanged -= download_ProgressChanged;
                x.GetAwaiter().GetResult();
            });
        }

        /// <summary>
        /// 异步下载为Bytes 并回报进度
        /// </summary>
        /// <param name="address">文件地址</param>
        /// <param name="progressAction">回调函数 无需调用update</param>
        public static async Task<byte[]> ExDownloadBytesAsync(string address, Action<string, string, int> progressAction)
        {
            void download_ProgressChanged(object sender, HttpProgressEventArgs e)
            {
                // Only the percentage is reported; both size strings are always empty.
                progressAction?.Invoke("", "", e.ProgressPercentage);
            }
            // ProgressMessageHandler wraps HttpClientHandler to raise receive progress. The
            // HttpClient disposes both when it is disposed.
            var progressMessageHandler = new ProgressMessageHandler(new HttpClientHandler());
            using var httpClient = new HttpClient(progressMessageHandler);
            // The 600-second limit covers reading the body as well, because GetAsync buffers the
            // content by default.
            httpClient.Timeout = TimeSpan.FromSeconds(600);
            progressMessageHandler.HttpReceiveProgress += download_ProgressChanged;
            try
            {
                var res = await httpClient.GetAsync(address);
                // A non-success status throws HttpRequestException, so a caller never receives an
                // error page's bytes.
                res.EnsureSuccessStatusCode();
                return await res.Content.ReadAsByteArrayAsync();
            }
            finally
            {
                // Runs on success and failure alike, so the handler never stays attached.
                progressMessageHandler.HttpReceiveProgress -= download_ProgressChanged;

            }



        }

        /// <summary>
        /// 判断文件是否占用
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool IsFileInUse(string fileName)
        {
            bool inUse = true;
            FileStream fs = null;
            try
            {
                // FileShare.None fails if any other handle is open. Any other failure, such as a
                // missing file or no read access, is also reported as in use.
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
                inUse = false;
            }
            catch
            {
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            return inUse;//true表示正在使用,false没有使用
        }

        /// <summary>
        /// 转换为文件大小文字
        /// </summary>
        /// <param name="_size"></param>
        /// <returns></returns>
        public static string HumanReadableFilesize(long? _size)
        {
            // A null size converts to 0 and prints "0 B". Each loop step divides by 1024: 1536
            // becomes 1.5 KB and rounds to "2 KB", while 5,452,595 becomes 5.2 MB and keeps two
            // decimals.
            double size = Convert.ToDouble(_size);
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };
            double mod = 1024.0;
            int i = 0;
            while (size >= mod)
            {
                size /= mod;
                i++;
            }

            string unit = units[i];

            if (unit == "B" || unit == "KB")
                return Math.Round(size).ToString() + " " + unit;
            else
                return Math.Round(size, 2) + " " + unit;
        }



        /// <summary>
        /// 是否有更新
        /// </summary>
        public static bool HasUpdate { get; set; }
        /// <summary>
        /// 是否有需要更新的运行库
        /// </summary>
        public static bool HasMissRuntimes => MissRuntimes.Count > 0;
        /// <summary>
        /// 是否有WebView2运行库
        /// </summary>
        public static bool HasWebViewRuntime => !string.IsNullOrEmpty(WebViewVersion);
        /// <summary>
        /// 缺少的运行库
        /// </summary>
        public static List<KeyValuePair<string, string>> MissRuntimes { get; set; }

        /// <summary>
        /// WebView2运行库的版本号 如果没有安装 则为null
        /// </summary>
        public static string WebViewVersion { get; set; }

        /// <summary>
        /// 获取需要安装的运行库
        /// </summary>
        /// <param name="runtimes"></param>
        /// <returns></returns>
        public static IEnumerable<KeyValuePair<string, string>> GetMissRuntimes(IEnumerable<KeyValuePair<string, string>> runtimes)
        {
            // If the command fails or writes anything to standard error, every requested runtime
            // is returned as missing.
            var rt = string.Empty;
            try
            {
                rt = CmdHelper.RunCmd("dotnet --list-runtimes").Trim();
            }
            catch
            {
                return runtimes;
            }

            // A runtime counts as present when any output line starts with its Key. For example,
            // the key "Microsoft.WindowsDesktop.App 6." matches "Microsoft.WindowsDesktop.App
            // 6.0.25 [path]". Unmatched entries are kept in input order, and only the Key is
            // compared.
            var runs = Regex.Split(rt, "\r\n");
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            foreach (var runtime in runtimes)
            {
                if (!runs.Where(x => x.StartsWith(runtime.Key)).Any())
                    list.Add(runtime);
            }

            return list;
        }

        /// <summary>
        /// 获取webview2的版本号
        /// </summary>
        public static string GetWebViewVersion()
        {
            using (var localKey = Microsoft.Win32.Registry.LocalMachine)
            {
                // Reads the pv value of a fixed client key under WOW6432Node. A missing key or
                // value leaves the result null, which HasWebViewRuntime treats as not installed.
                using (var fieldKey = localKey.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}", true))
                {
                    string version = null;
                    try
                    {
                        version = fieldKey.GetValue("pv")?.ToString();
                    }
                    catch
                    {
                    }
                    return version;
                }
            }
        }

        /// <summary>
        /// Starts as an empty array, so readers never see null before arguments are stored.
        /// </summary>
        public static string[] Args { get; set; } = new string[0];

        /// <summary>
        /// 将目录添加到环境变量中
        /// </summary>
        /// <param name="rootPath"></param>
        public static void TrySystemVar(string rootPath)
        {
            // One trailing backslash is removed. The stored value is trimmed and compared
            // case-insensitively, so D:\App\ matches a stored " d:\app " and nothing is written.
            rootPath = rootPath.EndsWith("\\") ? rootPath.Remove(rootPath.Length - 1) : rootPath;

            if (Environment.GetEnvironmentVariable("NorteZo", EnvironmentVariableTarget.Machine)?.Trim().ToLower() != rootPath.ToLower())
            {
                // Setting a machine-level variable needs administrator rights. The startup scripts
                // written by InstallMaxScript read this same variable.
                Environment.SetEnvironmentVariable("NorteZo", rootPath, EnvironmentVariableTarget.Machine);
            }
        }

        /// <summary>
        /// 安装maxscript
        /// </summary>
        public static void InstallMaxScript()
        {
            // The base folder must exist, because GetDirectories throws otherwise. Every subfolder
            // receives the same startup script in both language folders.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Autodesk\3dsMax");

            Directory.GetDirectories(path).ToList().ForEach(x =>
            {
                var path1 = Path.Combine(x, @"CHS\scripts\startup\NorteZo.ms");
                var path2 = Path.Combine(x, @"ENU\scripts\startup\NorteZo.ms");

                // The startup script loads the main script through the NorteZo environment
                // variable set by TrySystemVar. try/catch keeps 3ds Max starting when the variable
                // or file is missing.
                var content = "try(filein (pathConfig.appendPath (systemTools.getEnvVariable \"NorteZo\") \"Script\\3dsMax\\MainScript.ms\"))catch()";

                // Language folders are created when missing, and an existing script is
                // overwritten.
                Directory.CreateDirectory(Path.GetDirectoryName(path1));
                Directory.CreateDirectory(Path.GetDirectoryName(path2));

                File.WriteAllText(path1, content);
                File.WriteAllText(path2, content);
            });
        }
    }
}
