/*
 * Plays the host for the tests: it starts a replacement API server on a free local port, then
 * builds, configures and runs the desktop connector against it. Settings are "Name=Value" strings
 * applied over fixed defaults, and attribute lookups go through the connector's own mapping table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AccountRightApi;
using Contracts.Data;
using Contracts.Data.ImportModel;

namespace ConnectorMYOB.Tests
{
  /// <summary>Does the host's part for the tests: the API server's replacement and the connector's setup.</summary>
  static class Host
  {
    public static ApiServer StartServer(string data_file = null)
    {
      // Port 0 lets the operating system pick a free port. The listener is stopped right away so
      // that the server can bind that port.
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      int port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      // Defaults to the sample JSON copied next to the test assembly.
      return new ApiServer(data_file ?? Path.Combine(AppContext.BaseDirectory, "company-files.json"), $"http://localhost:{port}/accountright/");
    }

    /// <summary>The sample's company file, read through the desktop connector with these settings.</summary>
    public static ModelRoot ImportDesktop(ApiServer server, params string[] settings) =>
      ImportDesktop(server, ConnectorRunType.Normal, null, settings);

    public static ModelRoot ImportDesktop(ApiServer server, ConnectorRunType run_type, List<ConnectorManualModeSetting> manual, params string[] settings)
    {
      var describer = new MYOBDesktopDescriber();
      // Defaults come first, so a caller's setting with the same name, such as another Company
      // File, overwrites them.
      var info = Configure(describer.CreateConnectorInfo(),
        new[] { "Base API URL=" + server.Prefix, "Company File=Clearwater Trading", "Account Password=secret" }.Concat(settings));
      // ExtractData runs the whole import in one call, with log output going to the console.
      return describer.CreateEngine(info, new ConsoleLogger(), run_type, manual).ExtractData();
    }

    public static ConnectorInfo Configure(ConnectorInfo info, IEnumerable<string> settings)
    {
      // Splitting with a limit of 2 keeps any "=" inside the value. Single throws unless exactly
      // one configuration entry has the name.
      foreach (var parts in settings.Select(s => s.Split('=', 2)))
        info.configuration.Single(c => c.name == parts[0]).value = parts[1];
      return info;
    }

    /// <summary>
    /// Reads the mapping from a fresh connector info on each call and throws unless exactly one
    /// mapping has this source field.
    /// </summary>
    static int? AttributeId(string source_field) =>
      new MYOBDesktopDescriber().CreateConnectorInfo().mappings.Single(m => m.source_field == source_field).attributeid;

    /// <summary>The value of the entity's attribute mapped from this source field.</summary>
    public static object Attr(Entity entity, string source_field) =>
      entity.Attributes.Single(a => a.AttributeID == AttributeId(source_field)).Value;

    /// <summary>
    /// Builds the form the tests expect in IdentifiedBy; for example, a mapping ID of 12 gives
    /// "Attribute:12".
    /// </summary>
    public static string IdentifiedByAttribute(string source_field) => "Attribute:" + AttributeId(source_field);
  }
}
