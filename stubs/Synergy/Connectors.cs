// Stand-in for the host server's connector framework (SynergyServerScripting.Connectors): the engine
// and describer bases a connector derives from, and the licence server, which always refuses.
using System;
using System.Collections.Generic;
using System.Linq;
using Contracts.Data;
using Contracts.Data.ImportModel;

namespace SynergyServerScripting.Connectors
{
  public abstract class BaseConnectorEngine
  {
    protected ConnectorInfo _connector_instance;
    protected ILogger _logger;
    protected ConnectorRunType _connector_run_type;
    protected List<ConnectorManualModeSetting> _manual_mode_settings;
    protected List<ConnectorMappingExclusion> _mapping_exclusions;

    protected BaseConnectorEngine(ConnectorInfo connector_instance, ILogger logger, ConnectorRunType connector_run_type,
      List<ConnectorManualModeSetting> manual_mode_settings, List<ConnectorMappingExclusion> mapping_exclusions)
    {
      _connector_instance = connector_instance;
      _logger = logger;
      _connector_run_type = connector_run_type;
      _manual_mode_settings = manual_mode_settings;
      _mapping_exclusions = mapping_exclusions;
    }

    protected abstract int EngineRevision { get; }

    public abstract ModelRoot MyExtractData();

    protected virtual void ApplyTestModeFiltering(ModelRoot data) { }

    public virtual ConnectorLicenseDetail GetLicenseDetail() => new ConnectorLicenseDetail();

    /// <summary>Runs the import; in test mode the engine then marks the entities to include.</summary>
    public ModelRoot ExtractData()
    {
      _logger.LogMessage($"{_connector_instance.friendly_name}: engine revision {EngineRevision}", LogLevel.Info);
      var data = MyExtractData();
      if (_connector_run_type == ConnectorRunType.TestMode) ApplyTestModeFiltering(data);
      return data;
    }

    private ConnectorMapping FindMapping(string source_field) =>
      _connector_instance.mappings.FirstOrDefault(m => m.source_field == source_field && m.attributeid != null);

    /// <summary>An attribute of the mapping for this source field, null when the field is unmapped.</summary>
    protected AttributeEntity CreateAttrib(string source_field, object value)
    {
      var mapping = FindMapping(source_field);
      return mapping == null ? null : new AttributeEntity { AttributeID = mapping.attributeid, Value = value };
    }

    protected AttributeEntity ResolveMappedAttrib(Entity entity, string source_field)
    {
      var mapping = FindMapping(source_field);
      return mapping == null ? null : entity.Attributes.FirstOrDefault(a => a.AttributeID == mapping.attributeid);
    }

    protected string GetTestModeSetting(string name) =>
      _manual_mode_settings?.FirstOrDefault(s => s.Name == name)?.Value;

    protected void MarkFilterEntityIncluded<T>(IEnumerable<T> entities, Func<T, bool> predicate) where T : Entity
    {
      foreach (var entity in entities.Where(predicate)) entity.FilterIncluded = true;
    }
  }

  public abstract class BaseConnectorDescriber<T> where T : BaseConnectorEngine
  {
    public abstract string GetFriendlyName();
    public abstract string GetDownloadLink();
    public abstract IList<ConnectorConfigInfo> GetDefaultConfig();
    public abstract IList<ConnectorDefaultMapping> GetDefaultMappings();
    public abstract byte[] GetLogoSmall(ILogger logger);
    public abstract byte[] GetLogoLarge(ILogger logger);
    public abstract ConnectorManualModeSetup GetTestModeSetup();

    /// <summary>What the host does when the connector is added: default settings, and each default
    /// mapping given an attribute, numbered from 1.</summary>
    public ConnectorInfo CreateConnectorInfo()
    {
      var info = new ConnectorInfo { friendly_name = GetFriendlyName(), run_as_user_id = 1 };
      info.configuration.AddRange(GetDefaultConfig());
      int attribute_id = 1;
      foreach (var mapping in GetDefaultMappings())
        info.mappings.Add(new ConnectorMapping { source_field = mapping.SourceField, attributeid = attribute_id++ });
      return info;
    }

    public T CreateEngine(ConnectorInfo info, ILogger logger, ConnectorRunType run_type,
      List<ConnectorManualModeSetting> manual_mode_settings = null, List<ConnectorMappingExclusion> mapping_exclusions = null)
    {
      return (T)Activator.CreateInstance(typeof(T), info, logger, run_type, manual_mode_settings, mapping_exclusions);
    }
  }

  public class ConnectorLicenseDetail
  {
    public Guid ConnectorLicenseId { get; set; }
    public bool RequiresLicense { get; set; }
  }

  /// <summary>The licence server's stand-in: it always refuses.</summary>
  public static class LicenseServer
  {
    public static bool IsLicensed(Guid connector_license_id) => false;
  }
}
