/*
 * Signs the user in through MSAL and shares the result as static state that the rest of the app
 * reads. Login first tries the cached account silently and falls back to an interactive prompt. If
 * that prompt is cancelled, it switches the app to demo mode. On success it reads the profile from
 * Microsoft Graph, fills the static fields, logs telemetry and switches the button to Sign Out.
 * LogOut and ExtendLogin build on the same token cache, and ExtendLogin calls Login when a silent
 * refresh needs user input.
 */
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Collections.Generic;

namespace lorvaNia
{
    class User
    {
        public static AuthenticationResult authResult = null;
        public static string hash;
        public static string email;
        public static string groups;
        public static string session;
        public static bool isAdmin;
        public static string loginMessage;

        /// <summary>
        /// Resolved once, when the class is first used, so the first open window must already be
        /// the MainWindow; otherwise `as` yields null and every UI update below fails.
        /// </summary>
        private readonly static MainWindow mainWindow = Application.Current.Windows[0] as MainWindow;
        private readonly static string[] scopes = new string[] { "user.read" };

        //Login to get authentication info
        public async static Task Login()
        {
            //Get Login User
            string graphAPIEndpoint = "https://graph.microsoft.com/v1.0/me";


            try
            {
                System.Windows.Forms.Application.UseWaitCursor = true;
                //Get start time
                Stopwatch watch = new Stopwatch();
                watch.Start();

                Global.SetStatus("Auth user...");
                IPublicClientApplication app = App.PublicClientApp;
                // Mode is fixed at 2, so only the default branch runs: it uses the first account
                // found in MSAL's token cache, or null if the cache is empty.
                int Mode = 2;
                
                IAccount firstAccount; 
                switch (Mode)
                {
                    case 0:
                        firstAccount = PublicClientApplication.OperatingSystemAccount;
                        break;
                    case 1:
                        firstAccount = null;
                        break;
                    default:
                        var accounts = await app.GetAccountsAsync();
                        firstAccount = accounts.FirstOrDefault();
                        break;
                } // switch

                //Login
                try
                {
                    // Silent acquisition uses the cached token or refresh token for firstAccount;
                    // with no account cached it throws MsalUiRequiredException, which leads to the
                    // interactive prompt.
                    authResult = await app.AcquireTokenSilent(scopes, firstAccount)
                    .ExecuteAsync();
                }
                catch (MsalUiRequiredException e)
                {
                    // If Silent fails, try Interactive
                    Debug.Print(e.ToString());
                    try
                    {
                        // For MSAL.NET 4
                        authResult = await app.AcquireTokenInteractive(scopes)
                            .WithAccount(firstAccount)
                            .WithParentActivityOrWindow(new WindowInteropHelper(mainWindow).Handle)
                            .WithPrompt(Prompt.SelectAccount)
                            .ExecuteAsync();
                    }
                    catch(MsalException msalex)
                    {
                        Global.LogEvent($"Error Acquiring Token:{Environment.NewLine}{msalex}", false);
                        // Only these two error codes count as the user declining to sign in. They
                        // put the app in demo mode with a Sign In button and sample content. Other
                        // MSAL errors are just logged, and authResult keeps its previous value.
                        if (msalex.ErrorCode == "authentication_canceled" || msalex.ErrorCode == "WAM_aad_provider_error_3399614468")
                        {
						Global.SetStatus("");
                            Global.inDemoMode = true;
                            mainWindow.imgSignOut.Source = ImageHelper.GetAssetImage("sign-in-20.png");
                            mainWindow.tt_signout.Content = mainWindow.txtSignOut.Text = "Sign In";
                            mainWindow.AddSampleButton();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure other than a UI-required one ends the login here, without a
                    // prompt and without touching the UI.
                    Global.LogEvent($"Error Acquiring Token Silently:{Environment.NewLine}{ex}", false);
                    System.Windows.Forms.Application.UseWaitCursor = false;
                    return;
                }
                
                if ( authResult != null )
                {
                    // The Graph /me response supplies the user principal name that is used for the
                    // title, email and hash.
                    string appSvcResult = await Global.GetHttpContentWithToken(graphAPIEndpoint, authResult.AccessToken);

                    Global.LogEvent(appSvcResult, false);
                    OAuth2 OAuth2 = JsonConvert.DeserializeObject<OAuth2>(appSvcResult);
                    string loginAccount = OAuth2.UserPrincipalName;
                    loginMessage = " ( Logged in as " + loginAccount + ")";
                    mainWindow.Title = Global.AppTitle + loginMessage;

                    // The token request's correlation ID doubles as the session ID passed to
                    // telemetry.
                    session = authResult.CorrelationId.ToString();
                    //Get runtime
                    watch.Stop();
                    email = loginAccount;
                    // Only the hash of the principal name goes to telemetry, not the address
                    // itself.
                    hash = HashHelper.SHA256Hash(loginAccount);

                    await SQL.LogTelemetry(session, 0, Global.useSQLServer, hash, null, null, (int)watch.ElapsedMilliseconds);

                    //Display GraphAPI output log
                    Global.LogEvent("Auth user: " + watch.ElapsedMilliseconds.ToString() + " ms", false);
                    Global.LogEvent("Principal Name: " + loginAccount, false);
                    Global.LogEvent("User Principal Hash: " + hash, true);
                    Global.LogEvent("Log in email: " + authResult.Account.Username, true);

                    mainWindow.imgSignOut.Source = ImageHelper.GetAssetImage("sign-out-20.png");
                    mainWindow.tt_signout.Content = mainWindow.txtSignOut.Text = "Sign Out";
                    Global.GetDeviceID();
                }

                System.Windows.Forms.Application.UseWaitCursor = false;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.Application.UseWaitCursor = false;
                Global.ShowErrorMsg(ex);
            }
        }

        /// <summary>
        /// Removes only the first cached account and clears authResult. It then resets the window
        /// to its signed-out state. If the cache holds no account, nothing changes.
        /// </summary>
        public async static Task LogOut()
        {
            IEnumerable<IAccount> accounts = await App.PublicClientApp.GetAccountsAsync();
            if (accounts.Any())
            {
                try
                {
                    await App.PublicClientApp.RemoveAsync(accounts.FirstOrDefault());
                    authResult = null;
                    mainWindow.wrapPanel.Children.Clear();
                    mainWindow.orgList.Visibility = Visibility.Hidden;
                    Global.LogEvent("Signed-out", true);
                    Global.SetStatus("Signed-out");
                    mainWindow.imgSignOut.Source = ImageHelper.GetAssetImage("sign-in-20.png");
                    mainWindow.tt_signout.Content = mainWindow.txtSignOut.Text = "Sign In";
                    mainWindow.AddSampleButton();
                }
                catch (MsalException ex)
                {
                    Global.LogEvent("Error signing-out user: " + ex.Message, false);
                }
            }
        }

        //Extend Login Time
        public async static Task ExtendLogin()
        {
            // Demo mode has no token to extend, so the method does nothing there.
            if (!Global.inDemoMode)
            {
                // A refresh happens when there is no token or when its expiry has been reached.
                // For example, a token expiring at 10:00 UTC is refreshed from 10:00 UTC onward.
                if (authResult == null || authResult.ExpiresOn.ToUniversalTime() <= DateTime.UtcNow)
                {
                    // With no token, the ?. operator makes the logged expiry empty instead of
                    // throwing.
                    Global.LogEvent("Expire Time: " + authResult?.ExpiresOn.ToUniversalTime().ToString(), false);
                    try
                    {

                        // Cleared first, so that if the silent call throws, no expired token stays
                        // in authResult.
                        authResult = null;
                        IPublicClientApplication app = App.PublicClientApp;
                        var accounts = await app.GetAccountsAsync();
                        // The account stays in the cache, so its refresh token can get the new
                        // token without a prompt.
                        IAccount firstAccount = accounts.FirstOrDefault();
                        authResult = await app.AcquireTokenSilent(scopes, firstAccount)
                            .ExecuteAsync();
                        Global.LogEvent("New Expire Time: " + authResult.ExpiresOn.ToUniversalTime().ToString(), false);
                    }
                    catch (MsalUiRequiredException ex)
                    {
                        _ = ex; // to prevent warning about unused variable
                        // Falls back to the full Login flow, which can show the interactive
                        // prompt.
                        await User.Login();
                    }
                }
            }
        }

    }
}
