using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Internal;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A run of the program for a test: a fresh user-data folder, the log collected, and the same
/// start and typed commands as the player.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly List<string> Log = new List<string>();
    protected readonly string UserData = Path.Combine(Path.GetTempPath(), "program-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Directory.CreateDirectory(UserData);
        Application.persistentDataPath = UserData;
        Game.ServerUrl = null;
        Debug.Logged += OnLogged;
    }

    private void OnLogged(LogType type, string text) => Log.Add(text);

    protected void Start(string scene = "TitleScene") => Game.Start(scene);

    /// <summary>Runs typed commands, one a line, and gives what they printed.</summary>
    protected string Do(params string[] commands) => string.Join("\n", commands.Select(Game.Run).Where(s => s.Length > 0));

    protected static T Find<T>(string name = null) where T : UnityEngine.Object
        => Engine.FindAll<T>(true).First(o => name == null || o.name == name);

    protected int LogCount(string text) => Log.Count(l => l.Contains(text));

    private readonly List<(string Path, byte[] Bytes)> _changedDbs = new List<(string, byte[])>();

    /// <summary>Runs SQL on a database of StreamingAssets for this test only; the file is put back at the end.</summary>
    protected void ChangeStreamingDb(string file, string sql)
    {
        var path = Path.Combine(Application.streamingAssetsPath, file);
        _changedDbs.Add((path, File.ReadAllBytes(path)));
        using (var db = new SQLite.SQLiteConnection(path)) db.Execute(sql);
    }

    public virtual void Dispose()
    {
        Debug.Logged -= OnLogged;
        Engine.Reset();
        foreach (var (path, bytes) in Enumerable.Reverse(_changedDbs)) File.WriteAllBytes(path, bytes);
        try { Directory.Delete(UserData, true); } catch (IOException) { }
    }
}
