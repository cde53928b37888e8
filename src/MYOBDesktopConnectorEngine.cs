/*
 * Runs extraction against a locally served MYOB AccountRight API. MyExtractData reads the "Base
 * API URL" configuration entry and builds an ApiConfiguration and a CompanyFileService from it
 * into fields inherited from the base engine. It then calls the shared ExtractMYOBData with null
 * and returns the inherited _import_model.
 */
using System.Collections.Generic;
using System.Linq;

using Contracts;
using Contracts.Data;
using Contracts.Data.ImportModel;

using MYOB.AccountRight.SDK;
using MYOB.AccountRight.SDK.Contracts;
using MYOB.AccountRight.SDK.Services;

namespace ConnectorMYOB
{
    public class MYOBDesktopConnectorEngine : MYOBConnectorEngine
    {
        public MYOBDesktopConnectorEngine(
            ConnectorInfo connector_instance,
            ILogger logger,
            ConnectorRunType connector_run_type,
            List<ConnectorManualModeSetting> manual_mode_settings = null,
            List<ConnectorMappingExclusion> mapping_exclusions = null) :
            base(connector_instance, logger, connector_run_type, manual_mode_settings, mapping_exclusions) { }
        #region Abstract overrides
        protected override int EngineRevision { get { return 9; } }
        #endregion

        #region Extraction methods
        public override ModelRoot MyExtractData()
        {
            // Create API configuration
            _api_configuration = new ApiConfiguration(_connector_instance.configuration.First(c => c.name == "Base API URL").value);

            // Create company file service
            _company_file_service = new CompanyFileService(_api_configuration);

            // Extract the data
            ExtractMYOBData(null);

            return _import_model;
        }
        #endregion
    }
}
