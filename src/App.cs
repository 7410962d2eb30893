using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Broker;
using System.Windows;

namespace lorvaNia
{
    /// <summary>
    /// The WPF application. Program.Main creates it and runs the main window; it has no XAML.
    /// </summary>
    public class App : Application
    {
        // The launcher's app registration in Microsoft Entra ID.
        private const string ClientId = "6f1c2e0a-4b7d-4e3a-9c55-2d8f0b7a1e43";

        /// <summary>
        /// Signs in work and school accounts through the Windows broker.
        /// </summary>
        public static IPublicClientApplication PublicClientApp { get; } = PublicClientApplicationBuilder.Create(ClientId)
            .WithAuthority(AzureCloudInstance.AzurePublic, AadAuthorityAudience.AzureAdMultipleOrgs)
            .WithBroker(new BrokerOptions(BrokerOptions.OperatingSystems.Windows))
            .WithDefaultRedirectUri()
            .Build();
    }
}
