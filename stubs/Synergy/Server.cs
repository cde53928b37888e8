// Stand-in for the host server's settings (SynergyServerScripting.Entities.Server), which the host
// program fills.
using System.Collections.Generic;

namespace SynergyServerScripting.Entities
{
  public static class Server
  {
    public static Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

    /// <summary>The host's setting of that name, null when absent.</summary>
    public static string GetSetting(string name) => Settings.TryGetValue(name, out var value) ? value : null;
  }
}
