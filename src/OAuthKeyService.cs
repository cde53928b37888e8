/*
 * Keeps MYOB OAuth tokens between runs as a JSON file in the server's GeneralStorage folder.
 * Construction loads any saved tokens, and each assignment to OAuthResponse rewrites the file.
 */
using System;
using MYOB.AccountRight.SDK;
using MYOB.AccountRight.SDK.Contracts;
using Newtonsoft.Json;
using SynergyServerScripting.Entities;
using System.IO;

namespace ConnectorMYOB
{
    public class OAuthKeyService : IOAuthKeyService
    {
        const string TOKENS_FILE = "MYOBTokens.json";
        private OAuthTokens _tokens;

        public OAuthKeyService()
        {
            ReadFromFile();
        }

        public OAuthTokens OAuthResponse
        {
            get { return _tokens; }
            // The field is set before saving, so if saving throws, this instance still holds the
            // new tokens.
            set
            {
                _tokens = value;
                SaveToFile();
            }
        }

        private void ReadFromFile()
        {
            string general_storage = Server.GetSetting("GeneralStorage");
            // If the folder setting or the file is missing, nothing is loaded and OAuthResponse
            // stays null.
            if (!string.IsNullOrWhiteSpace(general_storage) && Directory.Exists(general_storage))
            {
                string file = Path.Combine(general_storage, TOKENS_FILE);
                if (File.Exists(file))
                    _tokens = JsonConvert.DeserializeObject<OAuthTokens>(File.ReadAllText(file));
            }
            else
            {
                _tokens = null;
            }
        }

        private void SaveToFile()
        {
            string general_storage = Server.GetSetting("GeneralStorage");
            // Saving is stricter than reading: a missing folder throws instead of being skipped.
            if (string.IsNullOrWhiteSpace(general_storage) || !Directory.Exists(general_storage))
                throw new Exception("GeneralStorage setting needs to be defined");

            File.WriteAllText(Path.Combine(general_storage, TOKENS_FILE), JsonConvert.SerializeObject(_tokens));
        }
    }
}
