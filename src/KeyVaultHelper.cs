using Azure.Identity;
using Azure.Security.KeyVault.Secrets;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace lorvaNia
{
    /// <summary>
    /// Reads the launcher's secrets from its Azure Key Vault with the program's own credential, so
    /// that sample mode works with nobody signed in.
    /// </summary>
    public static class KeyVaultHelper
    {
        private const string KeyVaultUri = "https://lorvania-vault.vault.azure.net/";

        private static readonly SecretClient secretClient = new SecretClient(new Uri(KeyVaultUri), new DefaultAzureCredential());

        public static async Task<string> GetSecret(string name, Global.LogEventsTypes type)
        {
            Stopwatch watch = Stopwatch.StartNew();
            KeyVaultSecret secret = await secretClient.GetSecretAsync(name);
            watch.Stop();
            Global.LogEvent($"{type}: {watch.ElapsedMilliseconds} ms", false);
            return secret.Value;
        }
    }
}
