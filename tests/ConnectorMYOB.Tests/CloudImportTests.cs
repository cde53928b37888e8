/*
 * Runs the cloud connector end to end against the local server given by Host.StartServer, pointed
 * at it through ACCOUNTRIGHT_CLOUD_API_URL. The first test imports twice with one storage folder:
 * it checks that the first run writes MYOBTokens.json and keeps the API key out of the log, and
 * that the second run leaves that file unchanged. The second test checks that a missing or absent
 * GeneralStorage folder stops the run with a fixed message. Both tests change process-wide state:
 * the environment variable, Server.Settings and Console.Out.
 */
using System;
using System.IO;
using System.Linq;
using Contracts.Data;
using Contracts.Data.ImportModel;
using SynergyServerScripting.Entities;
using Xunit;
using static ConnectorMYOB.Tests.Host;

namespace ConnectorMYOB.Tests
{
  public class CloudImportTests
  {
    /// <summary>
    /// Each call builds a new describer, settings and engine, so anything carried from one import
    /// to the next has to live outside them, such as the tokens file in GeneralStorage.
    /// </summary>
    static ModelRoot ImportCloud()
    {
      var describer = new MYOBCloudDescriber();
      var info = Configure(describer.CreateConnectorInfo(),
        new[] { "Company File=Clearwater Trading", "Account Password=secret", "Authorisation Code=code-1", "API Key=key-1", "API Secret=secret-1" });
      return describer.CreateEngine(info, new ConsoleLogger(), ConnectorRunType.Normal).ExtractData();
    }

    [Fact]
    public void FirstRunExchangesAndStoresTokensAndTheSecondReusesThem()
    {
      using var server = StartServer();
      // The stub ApiConfiguration reads this variable, so the cloud engine's requests go to the
      // local server.
      Environment.SetEnvironmentVariable("ACCOUNTRIGHT_CLOUD_API_URL", server.Prefix);
      // A new empty folder each time means no tokens file from an earlier run can be reused by the
      // first import.
      var storage = Directory.CreateTempSubdirectory().FullName;
      Server.Settings["GeneralStorage"] = storage;
      var tokens_file = Path.Combine(storage, "MYOBTokens.json");

      var log = new StringWriter();
      var console = Console.Out;
      // The engine logs through ConsoleLogger, so redirecting Console.Out captures its log for the
      // asserts below.
      Console.SetOut(log);
      var first = ImportCloud();
      Console.SetOut(console);
      Assert.Contains("Setting API Configuration", log.ToString());
      Assert.DoesNotContain("key-1", log.ToString());
      var tokens = File.ReadAllText(tokens_file);
      Assert.Contains("AccessToken", tokens);
      // These counts come from the data the server serves: 4 contacts, 2 companies and a single
      // project holding 2 tasks.
      Assert.Equal(4, first.Contacts.Count);
      Assert.Equal(2, first.Companies.Count);
      Assert.Equal(2, first.Projects.Single().Tasks.Count);

      var second = ImportCloud();
      // The stub OAuthService returns new random tokens on every exchange, so an unchanged file
      // shows that the second run did not exchange the code again.
      Assert.Equal(tokens, File.ReadAllText(tokens_file));
      Assert.Equal(first.Contacts.Select(c => c.LastName), second.Contacts.Select(c => c.LastName));
    }

    [Fact]
    public void WithoutGeneralStorageTheRunEndsBeforeAnyCardIsRead()
    {
      // Port 1 is only a placeholder address; the run must fail before any request is made.
      Environment.SetEnvironmentVariable("ACCOUNTRIGHT_CLOUD_API_URL", "http://localhost:1/accountright/");
      // Two cases: the setting is absent (null), or it names a fresh folder under the temp path
      // that is never created.
      foreach (var storage in new[] { null, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) })
      {
        Server.Settings.Remove("GeneralStorage");
        if (storage != null) Server.Settings["GeneralStorage"] = storage;
        // Assert.Throws needs the exact type Exception, so a subclass thrown at this point would
        // fail the test.
        var error = Assert.Throws<Exception>(() => ImportCloud());
        Assert.Equal("GeneralStorage setting needs to be defined", error.Message);
      }
    }
  }
}
