/*
 * Describes the cloud variant of the MYOB connector to the host: its display name, the base
 * settings plus the three settings the cloud engine reads, and a download location.
 */
using System.Collections.Generic;

using Contracts;
using Contracts.Data;

using SynergyServerScripting.Connectors;

namespace ConnectorMYOB
{
    public class MYOBCloudDescriber : MYOBConnectorDescriber<MYOBCloudConnectorEngine>
    {
        public override string GetFriendlyName()
        {
            return "MYOB AccountRight Cloud Connector";
        }

        public override IList<ConnectorConfigInfo> GetDefaultConfig()
        {
            IList<ConnectorConfigInfo> configuration = base.GetDefaultConfig();

            // These names must match the strings MYOBCloudConnectorEngine passes to First, or
            // extraction throws. The authorisation code's default value is a prompt, not a usable
            // code.
            configuration.Add(new ConnectorConfigInfo() { name = "Authorisation Code", value = "Click 'Authorise' to generate code", type = ConnectorConfigInfoType.String, description = "The authorisation code to connect to the cloud. After entering the key and secret, select 'Authorise' to generate." });
            configuration.Add(new ConnectorConfigInfo() { name = "API Key", value = "", type = ConnectorConfigInfoType.Password, description = "The MYOB API Key." });
            configuration.Add(new ConnectorConfigInfo() { name = "API Secret", value = "", type = ConnectorConfigInfoType.Password, description = "The MYOB API Secret." });

            return configuration;
        }

        public override string GetDownloadLink()
        {
            return "http://www.connectors.example/downloads/connectors#myobcloud";
        }
    }
}
