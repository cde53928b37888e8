/*
 * Checks the two describers' fixed descriptions: names, download links, setting order and types,
 * the 23 default mappings and their numbering by CreateConnectorInfo, the logo bytes and the
 * test-mode settings. The last test runs Example.Program.Main directly and checks its exit codes
 * and console text for a refused licence and for an unknown setting.
 */
using System;
using System.IO;
using System.Linq;
using Contracts.Data;
using Xunit;

namespace ConnectorMYOB.Tests
{
  public class DescriberTests
  {
    /// <summary>
    /// The six settings both describers list first, in this order; each describer then appends its
    /// own.
    /// </summary>
    static readonly string[] SHARED_SETTINGS = { "Account Username", "Account Password", "Company File", "Only Import Active Entities", "Identifiers To Import", "Import Company Contact" };

    [Fact]
    public void DesktopDescriptionListsSharedSettingsThenBaseApiUrl()
    {
      var describer = new MYOBDesktopDescriber();
      var config = describer.GetDefaultConfig();

      Assert.Equal("MYOB AccountRight Desktop Connector", describer.GetFriendlyName());
      Assert.Equal("http://www.vendor.example/downloads/connectors#myobdesktop", describer.GetDownloadLink());
      // Desktop adds a single setting after the shared six.
      Assert.Equal(SHARED_SETTINGS.Append("Base API URL"), config.Select(c => c.name));
      // Its default points at port 8090 on localhost, the port ApiServer uses by default.
      Assert.Equal("http://localhost:8090/accountright", config.Last().value);
    }

    [Fact]
    public void CloudDescriptionListsSharedSettingsThenCodeKeyAndSecret()
    {
      var describer = new MYOBCloudDescriber();
      var config = describer.GetDefaultConfig();

      Assert.Equal("MYOB AccountRight Cloud Connector", describer.GetFriendlyName());
      Assert.Equal("http://www.connectors.example/downloads/connectors#myobcloud", describer.GetDownloadLink());
      Assert.Equal(SHARED_SETTINGS.Concat(new[] { "Authorisation Code", "API Key", "API Secret" }), config.Select(c => c.name));
      // The secret is typed Password, which Program masks when printing it.
      Assert.Equal(ConnectorConfigInfoType.Password, config.Single(c => c.name == "API Secret").type);
    }

    [Fact]
    public void DefaultMappingsBecomeNumberedConnectorMappings()
    {
      var describer = new MYOBDesktopDescriber();
      var mappings = describer.GetDefaultMappings();
      var info = describer.CreateConnectorInfo();

      // 8 contact, 12 company, 1 project and 2 task mappings add up to 23, so no other entity type
      // appears.
      Assert.Equal(23, mappings.Count);
      Assert.Equal(new[] { 8, 12, 1, 2 }, new[] { ConnectorMappingEntityType.Contact, ConnectorMappingEntityType.Company, ConnectorMappingEntityType.Project, ConnectorMappingEntityType.Task }
        .Select(t => mappings.Count(m => m.EntityType == t)));
      Assert.Equal(mappings.Select(m => m.SourceField), info.mappings.Select(m => m.source_field));
      // CreateConnectorInfo numbers attribute ids from 1 in mapping order, so the ids run 1 to 23
      // alongside the source fields above.
      Assert.Equal(Enumerable.Range(1, 23), info.mappings.Select(m => m.attributeid.Value));
    }

    [Fact]
    public void LogosAreTheEmbeddedPngs()
    {
      var describer = new MYOBCloudDescriber();
      foreach (var logo in new[] { describer.GetLogoSmall(new ConsoleLogger()), describer.GetLogoLarge(new ConsoleLogger()) })
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, logo.Take(4));
    }

    [Fact]
    public void TestModeSetupNamesTheSettingsTheEngineReads()
    {
      var setup = new MYOBDesktopDescriber().GetTestModeSetup();

      Assert.True(setup.IsSupported);
      Assert.Equal(new[] { "Individual Email", "Company Name", "Job Name" }, setup.Settings.Select(s => s.Name));
      // Names and types pair up by position: Individual Email with Contact, Company Name with
      // Company, Job Name with Task.
      Assert.Equal(new[] { ConnectorMappingEntityType.Contact, ConnectorMappingEntityType.Company, ConnectorMappingEntityType.Task }, setup.Settings.Select(s => s.Type));
    }

    [Fact]
    public void StartStopsAtTheRefusedLicenceOrAnUnknownSetting()
    {
      var output = new StringWriter();
      var console = Console.Out;
      Console.SetOut(output);
      try
      {
        Assert.Equal(1, Example.Program.Main(new[] { "cloud", "API Key=key", "API Secret=secret" }));
        Assert.Contains("refused", output.ToString());
        Assert.Contains("API Secret = (hidden)", output.ToString());
        // An unknown setting name ends the desktop run with 2 before any engine is created.
        Assert.Equal(2, Example.Program.Main(new[] { "desktop", "No Such Setting=1" }));
        Assert.Contains("\"No Such Setting\" is not a setting", output.ToString());
      }
      finally
      {
        // Restoring Console.Out in finally keeps a failed assert from leaving later tests writing
        // to this StringWriter.
        Console.SetOut(console);
      }
    }
  }
}
