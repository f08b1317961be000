/*
 * Runs shell commands through cmd.exe /c, either hidden with captured output or elevated through
 * the runas verb. The sequence overloads join several commands with & so that one cmd process runs
 * them one after another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace NorteZo
{
    public class CmdHelper
    {
        /// <summary>
        /// Returns everything the command wrote to standard output. Any text on standard error
        /// becomes an exception instead, even if the command itself succeeded.
        /// </summary>
        public static string RunCmd(string argument)
        {
            //指定启动进程是调用的应用程序和命令行参数
            var psi = new ProcessStartInfo("cmd.exe")
            {
                Arguments = "/c " + argument,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using var process = new Process { StartInfo = psi };

            process.Start();
            // Standard output is drained while standard error is read, so neither pipe can fill up.
            var output = process.StandardOutput.ReadToEndAsync();
            string err = process.StandardError.ReadToEnd();
            // Any non-empty error text counts as failure, so callers get an exception rather than
            // partial output.
            if (!string.IsNullOrEmpty(err))
                throw new Exception(err);
            string s = output.Result;//输出
            process.Close();
            return s;
        }
        /// <summary>
        /// Example: ["a", "b"] becomes "a&amp;b", which cmd runs as a and then b, whatever a's exit
        /// code is.
        /// </summary>
        public static string RunCmd(IEnumerable<string> arguments) => RunCmd(string.Join("&", arguments));
        public static void RunCmdUAC(String argument)
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.FileName = "cmd.exe"; //执行命令的过程，是Windows的cmd命令窗口
            psi.Arguments = "/c " + argument;    //参数 /c表示执行完命令后关闭cmd命令窗口，/k表示执行完命令后保留cmd命令窗口
            // runas only works with UseShellExecute, which rules out redirection, so this overload
            // returns nothing.
            psi.Verb = "runas";
            psi.UseShellExecute = true;
            Process p = new Process();
            p.StartInfo = psi;//调用的应用程序和命令行参数
            p.Start();//启动
            // Blocks until the elevated cmd exits. If the elevation prompt is declined, Start
            // throws and this line is not reached.
            p.WaitForExit();

            p.Close();//释放资源
        }

        public static void RunCmdUAC(IEnumerable<string> arguments) => RunCmdUAC(string.Join("&", arguments));
    }
}
