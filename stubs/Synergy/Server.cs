// Stand-in for the host server's file access (Contracts.IO, handed on to System.IO) and its settings
// (SynergyServerScripting.Entities.Server), which the host program fills.
using System.Collections.Generic;

namespace Contracts.IO
{
  public static class Directory
  {
    public static bool Exists(string path) => System.IO.Directory.Exists(path);
  }

  public static class File
  {
    public static bool Exists(string path) => System.IO.File.Exists(path);
    public static string ReadAllText(string path) => System.IO.File.ReadAllText(path);
    public static void WriteAllText(string path, string contents) => System.IO.File.WriteAllText(path, contents);
  }

  public static class Path
  {
    public static string Combine(string[] paths) => System.IO.Path.Combine(paths);
  }
}

namespace SynergyServerScripting.Entities
{
  public static class Server
  {
    public static Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

    /// <summary>The host's setting of that name, null when absent.</summary>
    public static string GetSetting(string name) => Settings.TryGetValue(name, out var value) ? value : null;
  }
}
