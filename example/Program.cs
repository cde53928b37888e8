// The start: does the host server's part and no more. It describes a connector, builds its
// ConnectorInfo from the given settings, creates the engine and checks its licence with the licence
// server, whose stand-in always refuses. Run: dotnet run -- desktop|cloud ["Setting Name=value" ...]
using System;
using System.Collections.Generic;
using System.Linq;
using Contracts.Data;
using ConnectorMYOB;
using SynergyServerScripting.Connectors;

namespace Example
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      // The first argument picks the describer; each later argument is one setting written as
      // "Setting Name=value".
      var settings = args.Skip(1);
      // An empty argument list gives null here, which takes the default branch, so it ends with
      // the usage text and exit code 2, just like an unknown first word.
      switch (args.FirstOrDefault())
      {
        case "desktop": return Run(new MYOBDesktopDescriber(), settings);
        case "cloud": return Run(new MYOBCloudDescriber(), settings);
        default:
          Console.WriteLine("usage: example desktop|cloud [\"Setting Name=value\" ...]");
          return 2;
      }
    }

    /// <summary>
    /// Being generic over the engine type lets CreateEngine return the describer's own engine. Exit
    /// codes: 0 after an import, 1 when the licence is refused, 2 for a bad setting.
    /// </summary>
    private static int Run<T>(BaseConnectorDescriber<T> describer, IEnumerable<string> settings) where T : BaseConnectorEngine
    {
      var logger = new ConsoleLogger();
      Console.WriteLine(describer.GetFriendlyName());
      Console.WriteLine($"Download: {describer.GetDownloadLink()}");
      // The null-conditional Length prints nothing in place of the size when a describer returns
      // no logo.
      Console.WriteLine($"Logos: small {describer.GetLogoSmall(logger)?.Length} bytes, large {describer.GetLogoLarge(logger)?.Length} bytes");

      var info = describer.CreateConnectorInfo();
      foreach (var setting in settings)
      {
        var parts = setting.Split('=', 2);
        // Names must match exactly, including case and spaces.
        var config = info.configuration.FirstOrDefault(c => c.name == parts[0]);
        // An argument without '=' leaves only one part, so even a real setting name such as "API
        // Key" on its own stops the run here.
        if (config == null || parts.Length < 2)
        {
          Console.WriteLine($"\"{parts[0]}\" is not a setting of {info.friendly_name}; the run stops.");
          return 2;
        }
        // Giving the same setting twice keeps the later value.
        config.value = parts[1];
      }

      Console.WriteLine("Settings:");
      foreach (var config in info.configuration)
        Console.WriteLine($"  {config.name} = {(config.type == ConnectorConfigInfoType.Password && config.value != "" ? "(hidden)" : config.value)}");
      Console.WriteLine("Mappings:");
      foreach (var mapping in describer.GetDefaultMappings())
        Console.WriteLine($"  {mapping.EntityType}: {mapping.SourceField} -> {mapping.AttributeName} ({mapping.AttributeType})");
      Console.WriteLine("Test-mode settings:");
      foreach (var setting in describer.GetTestModeSetup().Settings)
        Console.WriteLine($"  {setting.Name}: {setting.Type} {setting.SourceField}");

      // A Normal run with no test-mode settings, so ExtractData skips test-mode filtering.
      var engine = describer.CreateEngine(info, logger, ConnectorRunType.Normal);
      var licence = engine.GetLicenseDetail();
      if (licence.RequiresLicense && !LicenseServer.IsLicensed(licence.ConnectorLicenseId))
      {
        Console.WriteLine($"The licence server refused licence {licence.ConnectorLicenseId}; the import does not run.");
        return 1;
      }

      var model = engine.ExtractData();
      // Tasks are held per project, so they are summed across all projects.
      Console.WriteLine($"Imported {model.Contacts.Count} contacts, {model.Companies.Count} companies, {model.Projects.Sum(p => p.Tasks.Count)} tasks.");
      return 0;
    }
  }
}
