// Stand-in for the host server's Contracts.Data types: the connector settings, mappings, test-mode
// settings and log that the host hands to a connector.
using System;
using System.Collections.Generic;

namespace Contracts.Data
{
  public enum LogLevel { Debug, Info, Error }

  public interface ILogger
  {
    void LogMessage(string message, LogLevel level);
    void LogException(string message, Exception exception);
  }

  /// <summary>The host's log, written to the console.</summary>
  public class ConsoleLogger : ILogger
  {
    public void LogMessage(string message, LogLevel level) => Console.WriteLine($"[{level}] {message}");
    public void LogException(string message, Exception exception) => Console.WriteLine($"[{LogLevel.Error}] {message}: {exception}");
  }

  public enum ConnectorRunType { Normal, TestMode }

  public class ConnectorInfo
  {
    public string friendly_name { get; set; }
    public int run_as_user_id { get; set; }
    public List<ConnectorConfigInfo> configuration { get; set; } = new List<ConnectorConfigInfo>();
    public List<ConnectorMapping> mappings { get; set; } = new List<ConnectorMapping>();
  }

  public enum ConnectorConfigInfoType { String, Password, Bool }

  public class ConnectorConfigInfo
  {
    public string name { get; set; }
    public string value { get; set; }
    public ConnectorConfigInfoType type { get; set; }
    public string description { get; set; }
  }

  public class ConnectorMapping
  {
    public string source_field { get; set; }
    public int? attributeid { get; set; }
  }

  public enum AttributeType { String, Address }

  public enum ConnectorMappingEntityType { Contact, Company, Project, Task }

  public class ConnectorDefaultMapping
  {
    public ConnectorDefaultMapping(ConnectorMappingEntityType entity_type, string source_field, string attribute_name, AttributeType attribute_type)
    {
      EntityType = entity_type;
      SourceField = source_field;
      AttributeName = attribute_name;
      AttributeType = attribute_type;
    }

    public ConnectorMappingEntityType EntityType { get; }
    public string SourceField { get; }
    public string AttributeName { get; }
    public AttributeType AttributeType { get; }
  }

  public class ConnectorManualModeSetup
  {
    public bool IsSupported { get; set; }
    public List<ConnectorManualModeSetting> Settings { get; set; }
  }

  public class ConnectorManualModeSetting
  {
    public string Name { get; set; }
    public ConnectorMappingEntityType Type { get; set; }
    public string SourceField { get; set; }
    public string Description { get; set; }
    public string Value { get; set; }
  }

  public class ConnectorMappingExclusion { }
}
