/*
 * Runs the built player as its own dotnet process with a separate PROGRAM_USER_DATA folder. It
 * pipes in a show command and then a quit command, and checks that the output names TitleScene and
 * that the process exits with code 0 within 60 s.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

public class StartTests
{
    [Fact]
    public void PipedShowThenQuitPrintsTitleSceneAndEndsWithZero()
    {
        var dll = Path.Combine(Path.GetDirectoryName(typeof(StartTests).Assembly.Location), "Player.dll");
        var psi = new ProcessStartInfo("dotnet", $"\"{dll}\"") { RedirectStandardInput = true, RedirectStandardOutput = true };
        psi.Environment["PROGRAM_USER_DATA"] = Path.Combine(Path.GetTempPath(), "program-start-test");
        using var p = Process.Start(psi);
        p.StandardInput.WriteLine("show");
        p.StandardInput.WriteLine("quit");
        p.StandardInput.Close();
        var output = p.StandardOutput.ReadToEnd();
        Assert.True(p.WaitForExit(60000));
        Assert.Contains("TitleScene", output);
        Assert.Equal(0, p.ExitCode);
    }
}
