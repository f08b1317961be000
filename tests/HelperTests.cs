using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Text;
using System.Threading.Tasks;
using NorteZo;
using Xunit;

// One class, so the tests that share Helper's static WebClient and InstallFolder run one at a time.
public class HelperTests
{
    [Fact]
    public async Task PackageIsDownloadedAndExtractedIntoTheInstallFolder()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var downloadProgress = new List<int>();
        byte[] package;
        using (Serve(Zip("v1"), out var url))
        {
            package = await Helper.ExDownloadBytesAsync(url, (m, v, p) => downloadProgress.Add(p));
            // An error status, here the listener's own not found, is a failed download.
            await Assert.ThrowsAsync<HttpRequestException>(() => Helper.ExDownloadBytesAsync(url.Replace("/file", "/missing"), null));
        }
        // Progress ends at 100 once the whole body has arrived.
        Assert.Equal(100, downloadProgress.Last());

        var extractProgress = new List<int>();
        Helper.Extract(new MemoryStream(package), folder, p => extractProgress.Add(p));
        Assert.Equal("exe", File.ReadAllText(Path.Combine(folder, "QingMo.exe")));
        Assert.Equal("v1", File.ReadAllText(Path.Combine(folder, "Data", "config.txt")));
        Assert.Equal(100, extractProgress.Last());

        // An update extracts over the installed files.
        Helper.Extract(new MemoryStream(Zip("v2")), folder);
        // The second extract overwrites existing files instead of failing on them.
        Assert.Equal("v2", File.ReadAllText(Path.Combine(folder, "Data", "config.txt")));
    }

    [Fact]
    public async Task WebViewInstallerIsSavedAndAFailedDownloadFaults()
    {
        var fileName = Path.Combine(Directory.CreateTempSubdirectory().FullName, "setup.exe");
        var progress = new List<int>();
        using (Serve(Encoding.ASCII.GetBytes("installer"), out var url))
            await Helper.ExDownFileAsync(url, fileName, (m, v, p) => progress.Add(p));
        Assert.Equal("installer", File.ReadAllText(fileName));
        Assert.Equal(100, progress.Last());

        // Nothing listens on a port that FreePort has just released, so the connection is refused.
        await Assert.ThrowsAnyAsync<Exception>(() => Helper.ExDownFileAsync($"http://127.0.0.1:{FreePort()}/setup.exe", fileName, null));
    }

    [Fact]
    public void RulesTheJobsRestOn()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        Helper.InstallFolder = folder;
        Assert.Equal(Path.Combine(folder, "QingMo.exe"), Helper.QingMoExePath);

        // Null counts as zero bytes.
        Assert.Equal("0 B", Helper.HumanReadableFilesize(null));
        Assert.Equal("1023 B", Helper.HumanReadableFilesize(1023));
        // 1536 is 1.5 KB, which shows as "2 KB", so KB is rounded to a whole number.
        Assert.Equal("2 KB", Helper.HumanReadableFilesize(1536));
        // 1234567 / 1048576 is about 1.177, shown as 1.18 MB. The interpolation uses the current
        // culture's decimal separator, as the result does.
        Assert.Equal($"{1.18} MB", Helper.HumanReadableFilesize(1234567));
        Assert.Equal($"{1.5} GB", Helper.HumanReadableFilesize(1610612736));

        Assert.True(Helper.IsDirectoryWritable(folder));
        // A folder that does not exist is reported as not writable, not created.
        Assert.False(Helper.IsDirectoryWritable(Path.Combine(folder, "missing")));
    }

    [Fact, SupportedOSPlatform("linux")]
    public async Task RunCmdReadsOutputLongerThanThePipeHolds()
    {
        // cmd.exe is Windows only: here a shell script of that name runs the command.
        var bin = Directory.CreateTempSubdirectory().FullName;
        var cmd = Path.Combine(bin, "cmd.exe");
        // The script drops the first argument and runs the rest as one sh command.
        File.WriteAllText(cmd, "#!/bin/sh\nshift\nexec sh -c \"$*\"\n");
        File.SetUnixFileMode(cmd, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        // The output of 100000 lines is far larger than a pipe buffer, so it is read while the
        // process runs. The timeout turns a hang into a failure.
        var output = await Task.Run(() => CmdHelper.RunCmd("seq 100000")).WaitAsync(TimeSpan.FromSeconds(30));
        Assert.EndsWith("\n100000\n", output);
    }

    private static byte[] Zip(string config)
    {
        var memory = new MemoryStream();
        using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
        {
            foreach (var (name, text) in new[] { ("QingMo.exe", "exe"), ("Data/config.txt", config) })
                using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                    writer.Write(text);
        }
        // The archive is disposed first so its directory is written. ToArray still works on the
        // closed stream.
        return memory.ToArray();
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Serves the bytes on loopback, at a port the system picked, until disposed.
    /// </summary>
    private static HttpListener Serve(byte[] body, out string url)
    {
        url = $"http://127.0.0.1:{FreePort()}/file";
        var listener = new HttpListener();
        // HttpListener prefixes must end in "/". Paths outside "/file/" get the listener's own
        // 404.
        listener.Prefixes.Add(url + "/");
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                // The length is set before writing, because headers go out with the first body
                // bytes.
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                context.Response.Close();
            }
        });
        return listener;
    }
}
