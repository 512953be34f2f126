// Stand-in for Easy Save 3: each ES3 file name is a JSON file under Application.persistentDataPath,
// holding one JSON value per key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

public static class ES3
{
    private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

    private static string PathOf(string filePath) => Path.Combine(Application.persistentDataPath, filePath);

    private static JsonObject Read(string filePath)
    {
        var path = PathOf(filePath);
        if (!File.Exists(path)) return new JsonObject();
        return JsonNode.Parse(File.ReadAllText(path)) as JsonObject ?? new JsonObject();
    }

    private static void Write(string filePath, JsonObject root)
    {
        var path = PathOf(filePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, root.ToJsonString(_options));
    }

    public static void Save<T>(string key, T value, string filePath)
    {
        var root = Read(filePath);
        // Each key holds only the value's plain System.Text.Json output, with public fields
        // included. Easy Save 3 instead writes each key as an object that holds the value's type
        // name beside the value.
        root[key] = JsonSerializer.SerializeToNode(value, _options);
        Write(filePath, root);
    }

    /// <summary>Throws FileNotFoundException when the file is missing, KeyNotFoundException when the key is.</summary>
    public static T Load<T>(string key, string filePath)
    {
        if (!FileExists(filePath)) throw new FileNotFoundException($"File \"{PathOf(filePath)}\" could not be found.");
        var root = Read(filePath);
        if (!root.TryGetPropertyValue(key, out var node))
            throw new KeyNotFoundException($"Key \"{key}\" was not found in file \"{filePath}\".");
        return node.Deserialize<T>(_options);
    }

    public static T Load<T>(string key, string filePath, T defaultValue)
    {
        var root = Read(filePath);
        return root.TryGetPropertyValue(key, out var node) ? node.Deserialize<T>(_options) : defaultValue;
    }

    public static bool KeyExists(string key, string filePath) => Read(filePath).ContainsKey(key);

    public static void DeleteKey(string key, string filePath)
    {
        var root = Read(filePath);
        if (root.Remove(key)) Write(filePath, root);
    }

    public static string[] GetKeys(string filePath)
    {
        if (!FileExists(filePath)) throw new FileNotFoundException($"File \"{filePath}\" could not be found.");
        return Read(filePath).Select(p => p.Key).ToArray();
    }

    public static bool FileExists(string filePath) => File.Exists(PathOf(filePath));
}

namespace ES3Types
{
    /// <summary>Easy Save's per-type serializers live in this namespace; here JSON does their work.</summary>
    public abstract class ES3Type { }
}
