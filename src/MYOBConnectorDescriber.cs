/*
 * Supplies the shared description of the MYOB connectors: default attribute mappings for contacts,
 * companies, projects and tasks, the base configuration settings, embedded logo images, and
 * test-mode settings that select single records. The generic parameter ties each concrete
 * describer to an engine deriving from MYOBConnectorEngine. MYOBCloudDescriber extends
 * GetDefaultConfig by calling this version first and appending to the list it returns. Logo
 * loading reads the assembly's embedded resources and turns any failure into a logged null.
 */
using Contracts;
using Contracts.Data;
using SynergyServerScripting;
using SynergyServerScripting.Connectors;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.IO;
using System.Reflection;
using Contracts.Data.ImportModel;


namespace ConnectorMYOB
{
    /// <summary>
    /// The constraint limits describers to MYOB engines; subclasses such as MYOBCloudDescriber add
    /// the friendly name and any extra settings.
    /// </summary>
    public abstract class MYOBConnectorDescriber<T> : 
                    BaseConnectorDescriber<T> where T : MYOBConnectorEngine
    {
        /// <summary>
        /// These are manifest resource names, built from the default namespace, folder and file
        /// name. Renaming or moving an image changes the name, and the logo methods then return
        /// null.
        /// </summary>
        private const string SMALL_LOGO = "ConnectorMYOB.Resources.MYOB_Small.png";
        private const string LARGE_LOGO = "ConnectorMYOB.Resources.MYOB_Large.png";

        // The test-mode setting names that MYOBConnectorEngine.ApplyTestModeFiltering reads.
        private const string MANUAL_INDIVIDUAL_EMAIL = "Individual Email";
        private const string MANUAL_COMPANY_NAME = "Company Name";
        private const string MANUAL_JOB_NAME = "Job Name";

        /// <summary>
        /// A new list is built on every call, so a caller that changes the result does not alter
        /// later defaults. In each entry, the first string carries the entity prefix that the
        /// second lacks, for example "Contact Phone 2" and "Phone 2".
        /// </summary>
        public override IList<ConnectorDefaultMapping> GetDefaultMappings()
        {
            var default_mappings = new List<ConnectorDefaultMapping>();

            //Contact mappings
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Contact, "Contact MYOB Card ID", "MYOB ID", AttributeType.String));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Contact, "Contact Phone", "Phone", AttributeType.String));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Contact, "Contact Phone 2", "Phone 2", AttributeType.String));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Contact, "Contact Phone 3", "Phone 3", AttributeType.String));
            // The two address entries are the only ones typed Address; every other mapping here is
            // String.
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Contact, "Contact Address", "Address", AttributeType.Address));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Contact, "Contact Hyperlink", "Hyperlink", AttributeType.String));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Contact, "Contact MYOB Display ID", "MYOB Display ID", AttributeType.String));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Contact, "Contact MYOB Card Type", "MYOB Card Type", AttributeType.String));

            //Company Mappings
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Company MYOB Card ID", "MYOB ID", AttributeType.String));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Company Phone", "Phone", AttributeType.String));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Company Phone 2", "Phone 2", AttributeType.String));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Company Phone 3", "Phone 3", AttributeType.String));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Company Fax", "Fax", AttributeType.String));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Company Address", "Address", AttributeType.Address));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Company Email", "Email", AttributeType.String));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Company Hyperlink", "Hyperlink", AttributeType.String));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Company MYOB Display ID", "MYOB Display ID", AttributeType.String));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Company MYOB Card Type", "MYOB Card Type", AttributeType.String));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Company ABN", "ABN", AttributeType.String));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Company, "Company Contact Name", "Contact Name", AttributeType.String));

            //Project Mappings
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Project, "Project MYOB Company File ID", "MYOB Company File ID", AttributeType.String));

            //Task Mappings
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Task, "Task MYOB Job ID", "MYOB Job ID", AttributeType.String));
            default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.Task, "Task MYOB Job Number", "MYOB Job Number", AttributeType.String));


            return default_mappings;
        }

        /// <summary>
        /// Returns a new list each time. MYOBCloudDescriber appends its settings to this result, so
        /// these entries come first in the cloud connector's configuration.
        /// </summary>
        public override IList<ConnectorConfigInfo> GetDefaultConfig()
        {
            var configuration = new List<ConnectorConfigInfo>();

            // Username defaults to "Administrator". The password starts empty and is typed
            // Password, as are the cloud API key and secret.
            configuration.Add(new ConnectorConfigInfo() { name = "Account Username", value = "Administrator", type = ConnectorConfigInfoType.String, description = "The MYOB account username." });
            configuration.Add(new ConnectorConfigInfo() { name = "Account Password", value = "", type = ConnectorConfigInfoType.Password, description = "The MYOB account password." });
            configuration.Add(new ConnectorConfigInfo() { name = "Company File", value = "", type = ConnectorConfigInfoType.String, description = "The name of the MYOB company file." });
            // Bool settings start with an empty value rather than a literal true or false.
            configuration.Add(new ConnectorConfigInfo() { name = "Only Import Active Entities", value = "", type = ConnectorConfigInfoType.Bool, description = "Restricts the connector to only import entities marked as active." });
            configuration.Add(new ConnectorConfigInfo() { name = "Identifiers To Import", value = "", type = ConnectorConfigInfoType.String, description = "The comma separated indentifiers that an entity must have selected to be imported (eg. A, D, Q). Leave blank to import entities regardless of their indentifiers." });
            configuration.Add(new ConnectorConfigInfo() { name = "Import Company Contact", value = "", type = ConnectorConfigInfoType.Bool, description = "For each company, also import a contact using the contact name field and the company details." });

            return configuration;
        }


        /// <summary>
        /// If the resource is missing, GetManifestResourceStream returns null, so CopyTo in
        /// GetResourceImageBytes throws. The catch logs the exception under the resource name and
        /// returns null instead of failing the caller.
        /// </summary>
        public override byte[] GetLogoSmall(ILogger logger)
        {
            try
            {
                return GetResourceImageBytes(Assembly.GetExecutingAssembly().GetManifestResourceStream(SMALL_LOGO));
            }
            catch (Exception e)
            {
                logger.LogException(SMALL_LOGO, e);
                return null;
            }
        }

        /// <summary>
        /// Works the same way as GetLogoSmall but for the large image, with the same null result on
        /// failure.
        /// </summary>
        public override byte[] GetLogoLarge(ILogger logger)
        {
            try
            {
                return GetResourceImageBytes(Assembly.GetExecutingAssembly().GetManifestResourceStream(LARGE_LOGO));
            }
            catch (Exception e)
            {
                logger.LogException(LARGE_LOGO, e);
                return null;
            }
        }

        /// <summary>
        /// Marks test mode as supported and offers three settings, one per entity type: a contact
        /// by Email, a company by Name and a task (a MYOB job) by Name.
        /// </summary>
        public override ConnectorManualModeSetup GetTestModeSetup()
        {
            var setup = new ConnectorManualModeSetup() { IsSupported = true };

            setup.Settings = new List<ConnectorManualModeSetting>();
            // Each setting's Type and SourceField name the entity and the field that the entered
            // value is compared with. Names come from the constants so they stay in step.
            setup.Settings.Add(new ConnectorManualModeSetting() { Name = MANUAL_INDIVIDUAL_EMAIL, Type = ConnectorMappingEntityType.Contact, SourceField = "Email", Description = "Enter the email of an individual contact to import from MYOB" });
            setup.Settings.Add(new ConnectorManualModeSetting() { Name = MANUAL_COMPANY_NAME, Type = ConnectorMappingEntityType.Company, SourceField = "Name", Description = "Enter the exact name of a company to import from MYOB" });
            setup.Settings.Add(new ConnectorManualModeSetting() { Name = MANUAL_JOB_NAME, Type = ConnectorMappingEntityType.Task, SourceField = "Name", Description = "Enter the exact name of a job in MYOB to import into oblazo Synergy as a task" });
           
            return setup;
        }

        /// <summary>
        /// Copies the stream into memory from its current position and returns the bytes. Only the
        /// MemoryStream is disposed here; the caller's stream is left as it is.
        /// </summary>
        private static byte[] GetResourceImageBytes(Stream stream)
        {
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
