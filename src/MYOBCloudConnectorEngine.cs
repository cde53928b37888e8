/*
 * Extracts data from a cloud-hosted MYOB AccountRight company. MyExtractData builds the SDK API
 * configuration from the stored connector settings and makes sure OAuth tokens exist in an
 * OAuthKeyService. It then creates the company file service and hands off to the shared
 * ExtractMYOBData, which fills the import model that is returned.
 */
using System.Collections.Generic;
using System.Linq;
using Contracts.Data;
using Contracts.Data.ImportModel;
using MYOB.AccountRight.SDK;
using MYOB.AccountRight.SDK.Services;

namespace ConnectorMYOB
{
    public class MYOBCloudConnectorEngine : MYOBConnectorEngine
    {
        public MYOBCloudConnectorEngine(ConnectorInfo connector_instance, ILogger logger, ConnectorRunType connector_run_type, List<ConnectorManualModeSetting> manual_mode_settings = null, List<ConnectorMappingExclusion> mapping_exclusions = null)
            : base(connector_instance, logger, connector_run_type, manual_mode_settings, mapping_exclusions)
        {

        }

        protected override int EngineRevision
        {
            get { return 9; }
        }

        public override ModelRoot MyExtractData()
        {
            // First throws if no setting with this exact name exists, so a connector missing its
            // key or secret stops here before any network call.
            string key = _connector_instance.configuration.First(c => c.name == "API Key").value;
            string secret = _connector_instance.configuration.First(c => c.name == "API Secret").value;
            _logger.LogMessage("Setting API Configuration", LogLevel.Debug);
            _api_configuration = new ApiConfiguration(key, secret, "http://desktop", "https://api.myob.com/accountright", true);

            //Setup the key store
            OAuthKeyService key_service = new OAuthKeyService();
            // Null means the key service found no saved tokens. The authorisation code is then
            // exchanged for tokens, and assigning them writes them to disk through the setter, so
            // later runs skip this branch.
            if (key_service.OAuthResponse == null)
            {
                string auth_code = _connector_instance.configuration.First(c => c.name == "Authorisation Code").value;
                _logger.LogMessage("Existing key store not found, attempting to generate tokens.", LogLevel.Debug);
                var authenticationService = new OAuthService(_api_configuration, null);
                var tokens = authenticationService.GetTokens(auth_code);
                key_service.OAuthResponse = tokens; 
            }
            else
            {
                _logger.LogMessage("Existing key store found", LogLevel.Debug);
            }

            _company_file_service = new CompanyFileService(_api_configuration, null, key_service);

            ExtractMYOBData(key_service);

            return _import_model;
        }
    }
}
