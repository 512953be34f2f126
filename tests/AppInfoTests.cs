/*
 * Each test starts its own version server process on a free loopback port, points Game.ServerUrl
 * at it, starts the game and runs frames until an expected log line appears. It then checks the
 * shown texts, the update caution panel, the offline notice and the lines the server appended to
 * its access log. The apps file the server reads holds one app, so the version, build and app name
 * given to VersionServerProcess choose between the same-build, later-build and unknown-app (404)
 * cases. Two tests cover the offline cases: one starts no server, the other marks the device as
 * not reachable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Internal;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The version server stand-in as its own process on a free loopback port, with its own apps file
/// and access log; killed on Dispose.
/// </summary>
sealed class VersionServerProcess : IDisposable
{
    /// <summary>
    /// Base address with no trailing slash, set only after the server has printed its ready line.
    /// </summary>
    public readonly string Url;
    public readonly string LogFile;
    private readonly Process _process;
    /// <summary>
    /// A fresh GUID per instance, so tests never share an apps file or an access log.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "versionserver-test-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// The defaults are the version and build the game itself shows, so a default server reports
    /// the same build and no update is asked for.
    /// </summary>
    public VersionServerProcess(string version = "1.4", string build = "20260917134759", string appName = "Program")
    {
        Directory.CreateDirectory(_dir);
        string apps = Path.Combine(_dir, "apps.json");
        // One entry keyed by appName; any other name asked for gets a 404 from /api/version.
        File.WriteAllText(apps, $"{{ \"{appName}\": {{ \"version\": \"{version}\", \"build\": \"{build}\" }} }}");
        LogFile = Path.Combine(_dir, "access_infos.log");

        // Port 0 makes the OS pick a free port; it is read and then released so the server can
        // bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        // Built beside the tests (a project reference), so no test builds it again.
        var dll = Path.Combine(Path.GetDirectoryName(typeof(VersionServerProcess).Assembly.Location), "VersionServer.dll");
        // The port, apps file and log file are passed in the order the server expects; stdout is
        // redirected so the ready line can be read.
        var psi = new ProcessStartInfo("dotnet", $"\"{dll}\" {port} \"{apps}\" \"{LogFile}\"") { RedirectStandardOutput = true };
        _process = Process.Start(psi);
        // ReadLine blocks until the server prints, so no request is made before its listener has
        // started.
        string line = _process.StandardOutput.ReadLine();
        Assert.StartsWith("VersionServer listening on", line);
        // Keeps draining stdout in the background, because the server writes a line per request
        // and a full pipe would stall it.
        _ = _process.StandardOutput.ReadToEndAsync();
        Url = $"http://127.0.0.1:{port}";
    }

    /// <summary>
    /// One JSON line per POST /access_infos; the server creates the file on its first append, so
    /// before that this is empty.
    /// </summary>
    public string[] Records => File.Exists(LogFile) ? File.ReadAllLines(LogFile) : new string[0];

    public void Dispose()
    {
        // Kill(true) ends the whole process tree; the exception is swallowed when the process has
        // already exited.
        try { _process.Kill(true); _process.WaitForExit(5000); } catch (InvalidOperationException) { }
        _process.Dispose();
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }
}

public class AppInfoTests : GameTest
{
    /// <summary>Runs frames until the condition holds (web requests end in real time), at most 600.</summary>
    private void RunUntil(Func<bool> done)
    {
        // The condition is checked before each frame, so one that already holds runs no frames.
        for (int i = 0; i < 600 && !done(); i++) Do("frames 1");
        Assert.True(done(), "not reached within 600 frames");
    }

    /// <summary>
    /// activeInHierarchy, so a text under an inactive parent counts as hidden whatever it says.
    /// </summary>
    private static bool Shown(string name) => Find<TextMeshProUGUI>(name).gameObject.activeInHierarchy;

    [Fact]
    public void VersionShownAndSameBuildAsksNoUpdate()
    {
        using var server = new VersionServerProcess();
        // Set before Start, so the game's first request goes to this process.
        Game.ServerUrl = server.Url;
        Start();
        RunUntil(() => LogCount("This app is the latest verison.") == 1);

        var shown = Do("show");
        Assert.Contains("VersionNoText: Ver 1.4", shown);
        // The yyyyMMddHHmmss build is shown as month name, day, year and time.
        Assert.Contains("BuildNoText: Build No. Sep 17, 2026 13:47:59", shown);
        Assert.False(Find<GameObject>("UpdateCautionPanel").activeInHierarchy);
        Assert.False(Shown("OfflineNoticeText"));
    }

    [Fact]
    public void LaterBuildShowsUpdateCautionUntilOk()
    {
        using var server = new VersionServerProcess("1.5", "20270101090000");
        Game.ServerUrl = server.Url;
        Start();
        RunUntil(() => LogCount("This app is the old verison.") == 1);

        var shown = Do("show");
        Assert.Contains("CurVerText: 現在のバージョン Ver 1.4 Build No. Sep 17, 2026 13:47:59", shown);
        Assert.Contains("NewVerText: 新しいバージョン Ver 1.5 Build No. Jan 01, 2027 09:00:00", shown);

        Assert.Equal("", Do("click OKButton"));
        Assert.False(Find<GameObject>("UpdateCautionPanel").activeInHierarchy);
        Assert.DoesNotContain("NewVerText", Do("show"));
        // The OK button plays its push sound exactly once.
        Assert.Equal(1, LogCount("Audio play SE/PushDesitionButton29"));
    }

    [Fact]
    public void UnknownAppNameLogsTheErrorAndShowsNoPanel()
    {
        using var server = new VersionServerProcess(appName: "Other");
        Game.ServerUrl = server.Url;
        Start("AppInfoManagerDemo");
        // Both are awaited: the access record is still sent even though the version lookup fails.
        RunUntil(() => LogCount("エラー: 404") == 1 && LogCount("送信成功") == 1);

        Assert.False(Find<GameObject>("UpdateCautionPanel").activeInHierarchy);
        Assert.Contains("VersionNoText: Ver 1.4", Do("show"));
    }

    [Fact]
    public void NoServerShowsOfflineNoticeAndAsksNothingElse()
    {
        Start();
        RunUntil(() => Shown("OfflineNoticeText"));
        // Extra frames so that a late online message would still be counted.
        Do("frames 30");

        Assert.Equal(1, LogCount("オフライン: ネットワーク接続を確認してください"));
        Assert.Equal(0, LogCount("オンライン"));
        Assert.Contains("VersionNoText: Ver 1.4", Do("show"));
        Assert.False(Find<GameObject>("UpdateCautionPanel").activeInHierarchy);
    }

    [Fact]
    public void NotReachableDeviceShowsOfflineNoticeWithoutAskingTheServer()
    {
        using var server = new VersionServerProcess();
        Game.ServerUrl = server.Url;
        // Set before Start and restored in finally, so later tests see a reachable device.
        Application.internetReachability = NetworkReachability.NotReachable;
        try
        {
            Start();
            Do("frames 30");
            Assert.True(Shown("OfflineNoticeText"));
            Assert.Equal(1, LogCount("オフライン: インターネットに接続されていません"));
            Assert.Equal(0, LogCount("オンライン"));
            // No access record reached the server.
            Assert.Empty(server.Records);

            // Init asked before the module's own Start (as from another component's OnEnable).
            var copy = UnityEngine.Object.Instantiate(Find<AppInfoManager.AppInfoManager>().gameObject).GetComponent<AppInfoManager.AppInfoManager>();
            // Init runs on the copy in the same frame as Instantiate, before the copy's own Start
            // has run.
            copy.Init();
            Do("frames 2");
            Assert.True(((TextMeshProUGUI)copy.Get("offlineNoticeText")).gameObject.activeInHierarchy);
        }
        finally { Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; }
    }

    [Fact]
    public void OneStartSendsOneAccessRecordWithTheAppNameAndVersion()
    {
        using var server = new VersionServerProcess();
        Game.ServerUrl = server.Url;
        Start();
        RunUntil(() => LogCount("送信成功: OK") == 1);

        // Loading the title again makes a second system root, which destroys itself as it wakes.
        SceneManager.LoadScene("TitleScene");
        Do("frames 60");

        var record = Assert.Single(server.Records);
        var fields = JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, string>>(record);
        Assert.Equal("Program", fields["app_name"]);
        Assert.Equal("1.4", fields["app_version"]);
        Assert.Equal("20260917134759", fields["build_no"]);
        // Sent also where the variable is missing (here, off Windows), as an empty field.
        Assert.Equal(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE") ?? "", fields["cpu_architecture"]);
    }
}
