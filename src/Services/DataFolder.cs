using System;
using System.IO;

namespace SyveZa.Services;

/// <summary>
/// The app's data folder, LocalApplicationData/SyveZa: the one TunnelManager writes the sing-box
/// config to. The stores keep their small files here.
/// </summary>
internal static class DataFolder
{
    public static string Dir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyveZa");

    /// <summary>Null when the file does not exist.</summary>
    public static string? Read(string name)
    {
        var path = Path.Combine(Dir, name);
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    public static void Write(string name, string text)
    {
        Directory.CreateDirectory(Dir);
        File.WriteAllText(Path.Combine(Dir, name), text);
    }

    public static void Delete(string name) => File.Delete(Path.Combine(Dir, name));
}
