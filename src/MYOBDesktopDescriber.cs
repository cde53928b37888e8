/*
 * Describes the desktop MYOB connector through a display name, a download link and default
 * settings. The default settings are the base describer's list plus one string entry holding the
 * API base address.
 */
using System;
using System.Collections.Generic;

using Contracts;
using Contracts.Data;

namespace ConnectorMYOB
{
    public class MYOBDesktopDescriber : MYOBConnectorDescriber<MYOBDesktopConnectorEngine>
    {
        public override string GetFriendlyName()
        {
            return "MYOB AccountRight Desktop Connector";
        }
        public override IList<ConnectorConfigInfo> GetDefaultConfig()
        {
            IList<ConnectorConfigInfo> default_config = base.GetDefaultConfig();

            // This name must match the key the desktop engine looks up, or its extraction throws.
            default_config.Add(new ConnectorConfigInfo() { name = "Base API URL", value = "http://localhost:8090/accountright", type = ConnectorConfigInfoType.String, description = "The base URL to the MYOB AccountRight company files." });

            return default_config;
        }

        public override string GetDownloadLink()
        {
            return "http://www.vendor.example/downloads/connectors#myobdesktop";
        }
    }
}
