/*
 * Wraps a set of SQL Server stored procedures for a WPF client. The read methods return JSON, and
 * the other methods write admin changes or telemetry. Each data method gets the shared connection
 * string from GetConnectString, opens its own SqlConnection, and builds a stored-procedure command
 * from parameters made by BuildParameter. It then executes the command, reads any output parameter
 * and closes the connection. The read methods return the text the procedure writes to @jsonOutput,
 * or an empty string after reporting an error through Global.ShowErrorMsg. Most write and
 * telemetry methods first ask Global.IsConnectedToInternetAsync and return quietly when offline.
 * The connection string lives in one static field, so it is fetched once and then reused by every
 * method.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Notification.Wpf;
using System.Data.Common;
using System.Threading.Tasks;

namespace lorvaNia
{
    /// <summary>
    /// Holds no state except connectionString. Every method opens and closes its own connection, so
    /// no two calls share a transaction or a command. Calls may overlap, and SqlClient connection
    /// pooling decides whether a physical connection is reused between them.
    /// </summary>
    public static class SQL
    {
        /// <summary>
        /// Cache for GetConnectString, where null means not fetched yet. The field is public and
        /// static, so any code can read or overwrite it. Whatever it holds is used by every later
        /// call in this class until GetConnectString is called with forceGet true.
        /// </summary>
        public static string connectionString;

        /// <summary>
        /// Connection string for SQL Azure retrieved from the key vault to
        /// avoid storing unencrypted in the app itself.
        /// </summary>
        public async static Task<string> GetConnectString(bool forceGet = false)
        {
            // Returns the cached string when there is one. It fetches the secret named
            // sqlConn-Client only when the cache is null or forceGet is true. For example, the
            // first call fetches and stores the string, and every following call returns the
            // stored value without awaiting anything. A failed fetch leaves the cache unchanged,
            // so the next call tries again.
            try
            {
                // The single | evaluates both operands, which only reads two values here. Two
                // calls that overlap before the first fetch finishes can each see null and each
                // fetch. In that case the later assignment is the one kept.
                if (connectionString == null | forceGet == true)
                {
                    // The status text changes only on a real fetch, so cached calls do not touch
                    // the UI status line.
                    Global.SetStatus("Connecting to service...");
                    // The assignment happens only after the awaited helper returns without
                    // throwing, so an exception never replaces a cached value. The event-type
                    // value is passed through to the helper unchanged.
                    connectionString = await KeyVaultHelper.GetSecret("sqlConn-Client", Global.LogEventsTypes.GetConnStr);
                }
                return connectionString;
            }
            catch (Exception ex)
            {
                // The error is shown here, so the caller receives an empty string rather than an
                // exception. A caller that builds a SqlConnection from that empty string gets an
                // InvalidOperationException from OpenAsync, not a SqlException. This matters for
                // the methods below that catch SqlException only.
                Global.ShowErrorMsg(ex);
                return string.Empty;
            }
        }


        #region parameter builder 

        /// <summary>
        /// Creates a parameter through command.CreateParameter, so its concrete type matches the
        /// command's provider, a SqlParameter here. It does not add the parameter to the command.
        /// Callers add each one themselves, and the order of those Add calls fixes the index used
        /// later to read an output value. With the defaults it describes a string input parameter
        /// whose size is left unset.
        /// </summary>
        private static DbParameter BuildParameter(DbCommand command, string parName, object parValue = null, int parSize = 0,
                                                    DbType parType = DbType.String, ParameterDirection parDirection = ParameterDirection.Input)
        {
            // CreateParameter only builds the object. Membership in command.Parameters comes from
            // the caller's Add.
            DbParameter par = command.CreateParameter();

            // set properties for this Parameter 
            par.ParameterName = parName;
            // Output parameters are built with a null value, and the server fills Value in during
            // execution.
            par.Value = parValue;
            // DbType is set explicitly after Value, so the declared type is used rather than one
            // inferred from the value's runtime type.
            par.DbType = parType;
            // Direction decides whether Value is sent, read back after execution, or both.
            par.Direction = parDirection;
            // Size 0 is what callers pass for the fixed-width Boolean, Byte, Int32 and DateTime
            // parameters. String inputs get explicit widths from 32 to 512, and a longer string is
            // cut to that width when sent. JSON outputs get int.MaxValue.
            par.Size = parSize;

            return par;
        }
        #endregion


        #region User Stored Procedures
        /// <summary>
        /// Returns JSON object of ALL orgs that user is a member of.
        /// </summary>
        public static async Task<string> GetOrgs(string emailHash)
        {
            // Reads the orgs for one user as JSON. The caller's emailHash is sent as @UserKey at
            // index 0, and the procedure writes its result into @jsonOutput at index 1. Every
            // exception is caught, shown and turned into an empty string, so this method never
            // throws to its caller.
            try
            {
                // Reuses the cached connection string. Only the first call, or one following a
                // failed fetch, waits for the secret.
                string cs = await GetConnectString();

                // Each call gets a new connection object. await using disposes it even when an
                // await inside throws, which hands the connection back to the pool.
                await using (DbConnection connection = new SqlConnection(cs))
                {
                    await connection.OpenAsync();
                    await using (DbCommand command = connection.CreateCommand())
                    {
                        // StoredProcedure makes CommandText a procedure name rather than SQL text,
                        // and the parameters are bound by name.
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = "dbo.uspGetUserOrgs";
                        command.Parameters.Add(BuildParameter(command, "@UserKey", emailHash, 64, DbType.String, ParameterDirection.Input));
                        // A string output is only returned up to its Size, so the largest int is
                        // given to leave room for the whole JSON document.
                        command.Parameters.Add(BuildParameter(command, "@jsonOutput", null, int.MaxValue, DbType.String, ParameterDirection.Output));

                        // Output values are set only when execution has completed, so they are
                        // read after this await and never before it.
                        await command.ExecuteNonQueryAsync();
                        // Index 1 follows the Add order above, so inserting a parameter before
                        // @jsonOutput would make this read the wrong parameter. A DBNull output
                        // becomes an empty string through ToString, the same result as a failure.
                        string json = command.Parameters[1].Value.ToString();

                        // Clear runs after the value has been read because it empties the
                        // collection the index refers to. The explicit Dispose and CloseAsync run
                        // before the await using blocks dispose the same objects again on exit.
                        command.Parameters.Clear();
                        command.Dispose();
                        await connection.CloseAsync();
                        return json;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns JSON object of ALL USER applications that user and org is authorized for.
        /// </summary>
        public static async Task<string> GetApps(string orgKey, string userKey, bool isAdmin)
        {
            // Follows the same flow as GetOrgs with two inputs. isAdmin only chooses which
            // procedure runs, and both procedures receive identical @OrgKey, @UserKey and
            // @jsonOutput parameters, so both must accept that set.
            try
            {
                string cs = await GetConnectString();

                await using (DbConnection connection = new SqlConnection(cs))
                {
                    await connection.OpenAsync();
                    await using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // For example, isAdmin true runs dbo.uspGetOrgAppsAdmin and false runs
                        // dbo.uspGetOrgApps. There is no third case.
                        if (isAdmin)
                        {
                            command.CommandText = "dbo.uspGetOrgAppsAdmin";
                        }
                        else
                        {
                            command.CommandText = "dbo.uspGetOrgApps";
                        }
                        // @OrgKey and @UserKey are both sized 64 here.
                        command.Parameters.Add(BuildParameter(command, "@OrgKey", orgKey, 64, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@UserKey", userKey, 64, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@jsonOutput", null, int.MaxValue, DbType.String, ParameterDirection.Output));

                        await command.ExecuteNonQueryAsync();
                        // With two inputs ahead of it, the output sits at index 2 rather than the
                        // index 1 used by the single-input readers.
                        string json = command.Parameters[2].Value.ToString();

                        command.Parameters.Clear();
                        command.Dispose();
                        await connection.CloseAsync();
                        return json;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is shown and an empty string returned. Callers therefore see the same
                // value for a failure and for a procedure that leaves @jsonOutput null.
                Global.ShowErrorMsg(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns JSON object of App Configuration.
        /// </summary>
        public static async Task<string> GetAppConfig(string appKey)
        {
            // Reads one app's configuration JSON by its key. Like most readers it does not check
            // connectivity first, so an offline call fails in OpenAsync and that failure is shown
            // as an error.
            try
            {
                string cs = await GetConnectString();

                await using (DbConnection connection = new SqlConnection(cs))
                {
                    await connection.OpenAsync();
                    await using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = "dbo.uspGetAppConfig";
                        // @AppKey is sized 64 here, while GetAppGroups and the app write methods
                        // size it 36.
                        command.Parameters.Add(BuildParameter(command, "@AppKey", appKey, 64, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@jsonOutput", null, int.MaxValue, DbType.String, ParameterDirection.Output));

                        await command.ExecuteNonQueryAsync();
                        // A single input puts the output at index 1.
                        string json = command.Parameters[1].Value.ToString();

                        command.Parameters.Clear();
                        command.Dispose();
                        await connection.CloseAsync();
                        return json;
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch takes every exception type, so nothing propagates to the caller,
                // unlike AppConfigUpdate, which catches SqlException only.
                Global.ShowErrorMsg(ex);
                return string.Empty;

            }
        }

        /// <summary>
        /// Returns JSON object of ALL app applications and their maintenance status.
        /// </summary>
        public static async Task<string> GetAppsMaintenance(string orgKey, string userKey)
        {
            // The connectivity check comes before anything else, and an offline call returns an
            // empty string without showing an error. The argument true matches LogLaunch and
            // differs from the false passed by the admin write methods. Its effect is defined in
            // Global.
            var connectedToInternet = await Global.IsConnectedToInternetAsync(true);


            if (connectedToInternet)
            {
                try
                {
                    // The connection string is requested only when online, so an offline call
                    // never starts a secret fetch.
                    string cs = await GetConnectString();

                    await using (DbConnection connection = new SqlConnection(cs))
                    {
                        await connection.OpenAsync();
                        await using (DbCommand command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "dbo.uspGetOrgAppsMaintenance";
                            // Same input pair as GetApps, so the output is again the third
                            // parameter.
                            command.Parameters.Add(BuildParameter(command, "@OrgKey", orgKey, 64, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@UserKey", userKey, 64, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@jsonOutput", null, int.MaxValue, DbType.String, ParameterDirection.Output));

                            await command.ExecuteNonQueryAsync();
                            // Index 2 follows the two inputs added before @jsonOutput.
                            string json = command.Parameters[2].Value.ToString();

                            command.Parameters.Clear();
                            command.Dispose();
                            await connection.CloseAsync();
                            return json;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception whose HResult equals this constant is not shown, while every
                    // other exception is reported. Shown or not, every failure still returns an
                    // empty string below.
                    if (ex.HResult != -2146232060)
                    {
                        Global.ShowErrorMsg(ex);
                    }
                    return string.Empty;

                }
            }
            else
            {
                // The offline result equals the failure result and the DBNull result, so callers
                // cannot tell these three cases apart from the return value.
                return string.Empty;
            }
        }

        #endregion

        #region Admin Commands
        /// <summary>
        /// Retrieves all users in the organization.
        /// </summary>
        public static async Task<string> GetOrgUsers(string orgKey)
        {
            // Reads all users of one org as JSON through dbo.uspGetOrgUsers. The only input is
            // @OrgKey, so the output is read from index 1, and any exception yields an empty
            // string after being shown.
            try
            {
                string cs = await GetConnectString();

                await using (DbConnection connection = new SqlConnection(cs))
                {
                    await connection.OpenAsync();
                    await using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = "dbo.uspGetOrgUsers";
                        // @OrgKey is sized 64, matching the other org readers in this region.
                        command.Parameters.Add(BuildParameter(command, "@OrgKey", orgKey, 64, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@jsonOutput", null, int.MaxValue, DbType.String, ParameterDirection.Output));

                        await command.ExecuteNonQueryAsync();
                        // The index stays 1 because only @OrgKey precedes the output.
                        string json = command.Parameters[1].Value.ToString();

                        command.Parameters.Clear();
                        command.Dispose();
                        await connection.CloseAsync();
                        return json;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
                return string.Empty;

            }
        }

        /// <summary>
        /// Retrieves all groups for a given app.
        /// </summary>
        public static async Task<string> GetAppGroups(string appKey)
        {
            // Reads the groups linked to one app as JSON. It takes the same shape as GetOrgGroups,
            // but keyed by app rather than by org.
            try
            {
                string cs = await GetConnectString();

                await using (DbConnection connection = new SqlConnection(cs))
                {
                    await connection.OpenAsync();
                    await using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = "dbo.uspGetAppGroups";
                        // @AppKey is sized 36 here, so a longer key would be cut to 36 characters
                        // before reaching the procedure.
                        command.Parameters.Add(BuildParameter(command, "@AppKey", appKey, 36, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@jsonOutput", null, int.MaxValue, DbType.String, ParameterDirection.Output));
                        await command.ExecuteNonQueryAsync();
                        // The output is at index 1, directly after @AppKey.
                        string json = command.Parameters[1].Value.ToString();

                        command.Parameters.Clear();
                        command.Dispose();
                        await connection.CloseAsync();
                        return json;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Retrieves all groups for an organization.
        /// </summary>
        public static async Task<string> GetOrgGroups(string orgKey)
        {
            // Lists every group defined in an org. GetUserOrgGroups narrows the same kind of data
            // to the groups one user belongs to.
            try
            {
                string cs = await GetConnectString();

                await using (DbConnection connection = new SqlConnection(cs))
                {
                    await connection.OpenAsync();
                    await using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = "dbo.uspGetOrgGroups";
                        command.Parameters.Add(BuildParameter(command, "@OrgKey", orgKey, 64, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@jsonOutput", null, int.MaxValue, DbType.String, ParameterDirection.Output));
                        await command.ExecuteNonQueryAsync();
                        // One input, so the output is again at index 1.
                        string json = command.Parameters[1].Value.ToString();

                        command.Parameters.Clear();
                        command.Dispose();
                        await connection.CloseAsync();
                        return json;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
                return string.Empty;

            }
        }

        /// <summary>
        /// Returns a list of all groups the user is assigned to in the org.
        /// </summary>
        public static async Task<string> GetUserOrgGroups(string orgKey, string userKey)
        {
            // Reads the groups one user holds in one org. Both keys are sent, each sized 64, so
            // the JSON output is the third parameter.
            try
            {
                string cs = await GetConnectString();

                await using (DbConnection connection = new SqlConnection(cs))
                {
                    await connection.OpenAsync();
                    await using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = "dbo.uspGetUserOrgGroups";
                        command.Parameters.Add(BuildParameter(command, "@OrgKey", orgKey, 64, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@UserKey", userKey, 64, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@jsonOutput", null, int.MaxValue, DbType.String, ParameterDirection.Output));

                        await command.ExecuteNonQueryAsync();
                        // Index 2, because @OrgKey and @UserKey are added before @jsonOutput.
                        string json = command.Parameters[2].Value.ToString();

                        command.Parameters.Clear();
                        command.Dispose();
                        await connection.CloseAsync();
                        return json;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
                return string.Empty;

            }
        }

        /// <summary>
        /// Returns all apps defined for the organization.
        /// </summary>
        public static async Task<string> GetOrgAppList(string orgKey)
        {
            // Lists the apps defined for an org through dbo.uspGetOrgAppList. Only @OrgKey is
            // sent, unlike GetApps, which also passes @UserKey and chooses a procedure by isAdmin.
            try
            {
                string cs = await GetConnectString();

                await using (DbConnection connection = new SqlConnection(cs))
                {
                    await connection.OpenAsync();
                    await using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = "dbo.uspGetOrgAppList";
                        command.Parameters.Add(BuildParameter(command, "@OrgKey", orgKey, 64, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@jsonOutput", null, int.MaxValue, DbType.String, ParameterDirection.Output));

                        await command.ExecuteNonQueryAsync();
                        // The output is read from index 1, following the single @OrgKey input.
                        string json = command.Parameters[1].Value.ToString();

                        command.Parameters.Clear();
                        command.Dispose();
                        await connection.CloseAsync();
                        return json;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
                return string.Empty;

            }
        }
        #endregion


        #region Telemetry stored procedures 
        /// <summary>
        /// Logs the launch event. This is in a separate SP that can scale up to very
        /// large numbers better than a larger generic SP.
        /// </summary> 
        public async static Task LogLaunch(string sessionId, string orgKey, string userKey, string appKey, string machineKey, string machineName,
            bool shortcutLaunch, bool privateLabel)
        {

            // Sends one launch record when online, and skips it quietly when offline. Nothing is
            // queued or retried, so an offline launch is simply not recorded.
            bool connectedToInternet = await Global.IsConnectedToInternetAsync(true);

            if (connectedToInternet)
            {
                try
                {
                    string cs = await GetConnectString();

                    await using (DbConnection connection = new SqlConnection(cs))
                    {
                        await connection.OpenAsync();
                        await using (DbCommand command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "dbo.uspLogLaunch";
                            // Key widths here are 36 for the session, org and app keys and 64 for
                            // the user key, machine key and machine name. Longer values are cut to
                            // those widths when sent.
                            command.Parameters.Add(BuildParameter(command, "@SessionID", sessionId, 36, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@OrgKey", orgKey, 36, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@UserKey", userKey, 64, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@AppKey", appKey, 36, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@MachineKey", machineKey, 64, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@MachineName", machineName, 64, DbType.String, ParameterDirection.Input));
                            // Size 0 is used for the two Boolean flags because their width is
                            // fixed. Both flags are always sent, as true or false.
                            command.Parameters.Add(BuildParameter(command, "@ShortcutLaunch", shortcutLaunch, 0, DbType.Boolean, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@PrivateLabel", privateLabel, 0, DbType.Boolean, ParameterDirection.Input));

                            // The affected-row count is discarded and no output parameter exists,
                            // so the only visible outcomes are completion, a shown error or a
                            // propagated exception.
                            await command.ExecuteNonQueryAsync();

                            command.Parameters.Clear();
                            command.Dispose();
                            await connection.CloseAsync();
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // Passes false as the second argument, as LogTelemetry does, whereas the admin
                    // write methods pass true.
                    Global.ShowErrorMsg(ex, false);
                }
            }
        }

        /// <summary>
        /// Logs the telemetry events. This is in a separate SP that can scale up to very
        /// large numbers better than a larger generic SP.
        /// </summary> 
        public async static Task LogTelemetry(string sessionId, int eventCode, bool isSQL,
                    string userKey, string orgKey, string appKey, int duration)
        {
            // The connectivity check runs before isSQL is looked at and uses false, unlike
            // LogLaunch. A call with isSQL false therefore still waits for the check and then does
            // nothing.
            bool connectedToInternet = await Global.IsConnectedToInternetAsync(false);

            if (connectedToInternet)
            {
                try
                {
                    // Only calls with isSQL true reach the database, so the @IsSQL parameter below
                    // is always sent as true.
                    if (isSQL)
                    {
                        string cs = await GetConnectString();

                        await using (DbConnection connection = new SqlConnection(cs))
                        {
                            await connection.OpenAsync();
                            await using (DbCommand command = connection.CreateCommand())
                            {
                                command.CommandType = CommandType.StoredProcedure;
                                command.CommandText = "dbo.uspLogTelemetry";
                                command.Parameters.Add(BuildParameter(command, "@SessionID", sessionId, 36, DbType.String, ParameterDirection.Input));
                                // eventCode and duration are sent as Int32 exactly as received,
                                // with no range check. For example, eventCode 5 and duration 120
                                // arrive as 5 and 120.
                                command.Parameters.Add(BuildParameter(command, "@EventCode", eventCode, 0, DbType.Int32, ParameterDirection.Input));
                                command.Parameters.Add(BuildParameter(command, "@IsSQL", isSQL, 0, DbType.Boolean, ParameterDirection.Input));
                                command.Parameters.Add(BuildParameter(command, "@UserKey", userKey, 64, DbType.String, ParameterDirection.Input));
                                // @OrgKey and @AppKey are sized 36 and @UserKey 64, the same
                                // widths as in LogLaunch.
                                command.Parameters.Add(BuildParameter(command, "@OrgKey", orgKey, 36, DbType.String, ParameterDirection.Input));
                                command.Parameters.Add(BuildParameter(command, "@AppKey", appKey, 36, DbType.String, ParameterDirection.Input));
                                command.Parameters.Add(BuildParameter(command, "@Duration", duration, 0, DbType.Int32, ParameterDirection.Input));

                                // No output is read. The record is written, and the method
                                // completes without a result.
                                await command.ExecuteNonQueryAsync();

                                command.Parameters.Clear();
                                command.Dispose();
                                await connection.CloseAsync();
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // Same narrow handling as LogLaunch: only SqlException is shown, with false as
                    // the second argument, and other exception types propagate.
                    Global.ShowErrorMsg(ex, false);
                }
            }
        }
        #endregion Telemetry stored procedures

        #region App Admin
        /// <summary>
        /// Updates all application paramters when changed by admin.
        /// </summary>
        public async static Task AppConfigUpdate(AppConfig appConfig)
        {
            // Writes every field of appConfig back through one procedure call, so unchanged fields
            // are resent with their current values. It returns quietly when offline. The success
            // toast appears only when execution and close both finish without throwing.
            bool connectedToInternet = await Global.IsConnectedToInternetAsync(false);

            if (connectedToInternet)
            {
                try
                {
                    string cs = await GetConnectString();

                    await using (DbConnection connection = new SqlConnection(cs))
                    {
                        await connection.OpenAsync();
                        await using (DbCommand command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "dbo.uspAppConfigUpdate";
                            // @AppKey is the only key sent and identifies the row to update. No
                            // org key is passed in this call.
                            command.Parameters.Add(BuildParameter(command, "@AppKey", appConfig.AppKey, 36, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@AppName", appConfig.AppName, 64, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@DisplayName", appConfig.DisplayName, 128, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@ToolTip", appConfig.ToolTip, 512, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@DeployPath", appConfig.DeployPath, 64, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@Icon", appConfig.Icon, 64, DbType.String, ParameterDirection.Input));
                            // The 86 and 64 variants are separate fields, each with its own path,
                            // start command and upload date, and they are all sent together.
                            command.Parameters.Add(BuildParameter(command, "@ZipLocation86", appConfig.ZipLocation86, 256, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@ZipLocation64", appConfig.ZipLocation64, 256, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@StartCommand86", appConfig.StartCommand86, 128, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@StartCommand64", appConfig.StartCommand64, 128, DbType.String, ParameterDirection.Input));
                            // The dates go as DateTime with Size 0, and their values are passed
                            // unchanged.
                            command.Parameters.Add(BuildParameter(command, "@ZipUploadDate86", appConfig.ZipUploadDate86, 0, DbType.DateTime, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@ZipUploadDate64", appConfig.ZipUploadDate64, 0, DbType.DateTime, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@AlwaysUnzip", appConfig.AlwaysUnzip, 0, DbType.Boolean, ParameterDirection.Input));
                            // The version fields are sent as Byte without a fallback. AppConfigAdd
                            // replaces a null with 0xFF, while this method passes the value as it
                            // is.
                            command.Parameters.Add(BuildParameter(command, "@AccessMinimumVersion", appConfig.AccessMinimumVersion, 0, DbType.Byte, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@AccessTargetVersion", appConfig.AccessTargetVersion, 0, DbType.Byte, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@Runtime", appConfig.Runtime, 0, DbType.Boolean, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@StartMacro", appConfig.StartMacro, 64, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@StartCmd", appConfig.StartCmd, 64, DbType.String, ParameterDirection.Input));
                            // @Archived is sent here but not by AppConfigAdd, so this method is
                            // where that flag is written.
                            command.Parameters.Add(BuildParameter(command, "@Archived", appConfig.Archived, 0, DbType.Boolean, ParameterDirection.Input));
                            // The maintenance text is sent with a width of 512, so anything longer
                            // is cut to 512 characters.
                            command.Parameters.Add(BuildParameter(command, "@MaintenanceMessage", appConfig.MaintenanceMessage, 512, DbType.String, ParameterDirection.Input));

                            await command.ExecuteNonQueryAsync();

                            command.Parameters.Clear();
                            command.Dispose();
                            await connection.CloseAsync();
                            // The toast uses the locally held AppName, not any value returned by
                            // the server.
                            Global.ToastNotification(Global.AppName + " Update", appConfig.AppName + " has been updated successfully. ", Notification.Wpf.NotificationType.Success);
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught, and it is reported with true as the second
                    // argument. Other exception types propagate to the caller.
                    Global.ShowErrorMsg(ex, true);
                }
            }
        }

        /// <summary>
        /// Adds a new app to Azure SQL based on the configuration passed to it.
        /// </summary>
        public async static Task<string> AppConfigAdd(AppConfig appConfig, string orgKey)
        {
            // Creates an app under orgKey and returns the key that the procedure generates, or an
            // empty string after a SqlException. Unlike AppConfigUpdate it does no connectivity
            // check, so an offline attempt fails inside OpenAsync and is caught there.
            try
            {
                string cs = await GetConnectString();

                await using (DbConnection connection = new SqlConnection(cs))
                {
                    await connection.OpenAsync();
                    await using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = "dbo.uspAppConfigAdd";
                        // The org key takes the first slot in place of an app key, because the new
                        // app's key comes back through @NewAppKey.
                        command.Parameters.Add(BuildParameter(command, "@OrgKey", orgKey, 36, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@AppName", appConfig.AppName, 64, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@DisplayName", appConfig.DisplayName, 128, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@ToolTip", appConfig.ToolTip, 512, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@DeployPath", appConfig.DeployPath, 64, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@Icon", appConfig.Icon, 64, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@ZipLocation86", appConfig.ZipLocation86, 256, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@ZipLocation64", appConfig.ZipLocation64, 256, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@StartCommand86", appConfig.StartCommand86, 128, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@StartCommand64", appConfig.StartCommand64, 128, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@ZipUploadDate86", appConfig.ZipUploadDate86, 0, DbType.DateTime, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@ZipUploadDate64", appConfig.ZipUploadDate64, 0, DbType.DateTime, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@AlwaysUnzip", appConfig.AlwaysUnzip, 0, DbType.Boolean, ParameterDirection.Input));
                        // A null version is replaced by 0xFF, so the Byte parameter always carries
                        // a value. For example, a null AccessMinimumVersion is sent as 255, and a
                        // value of 12 is sent as 12.
                        command.Parameters.Add(BuildParameter(command, "@AccessMinimumVersion", appConfig.AccessMinimumVersion ?? 0xFF, 0, DbType.Byte, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@AccessTargetVersion", appConfig.AccessTargetVersion ?? 0xFF, 0, DbType.Byte, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@Runtime", appConfig.Runtime, 0, DbType.Boolean, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@StartMacro", appConfig.StartMacro, 64, DbType.String, ParameterDirection.Input));
                        command.Parameters.Add(BuildParameter(command, "@StartCmd", appConfig.StartCmd, 64, DbType.String, ParameterDirection.Input));
                        // There is no @Archived parameter, unlike AppConfigUpdate.
                        command.Parameters.Add(BuildParameter(command, "@MaintenanceMessage", appConfig.MaintenanceMessage, 512, DbType.String, ParameterDirection.Input));
                        // The output key is added last, after the nineteen inputs at indexes 0 to
                        // 18, which places it at index 19.
                        command.Parameters.Add(BuildParameter(command, "@NewAppKey", null, 64, DbType.String, ParameterDirection.Output));
                        await command.ExecuteNonQueryAsync();
                        // The direct cast succeeds only for a string or null value, so the
                        // procedure must assign @NewAppKey. Reordering the Add calls above would
                        // also break this index.
                        string newKey = (string)command.Parameters[19].Value;

                        command.Parameters.Clear();
                        command.Dispose();
                        await connection.CloseAsync();
                        // The toast is raised only after the new key has been read and the
                        // connection closed.
                        Global.ToastNotification(Global.AppName + " Add Application", appConfig.AppName + " has been successfully created. ", Notification.Wpf.NotificationType.Success);
                        return newKey;
                    }
                }
            }
            catch (SqlException ex)
            {
                // A SqlException is shown and an empty string is returned in place of a key. Other
                // exception types propagate.
                Global.ShowErrorMsg(ex, true);
                return string.Empty;
            }
        }

        /// <summary>
        /// Adds an application to a group.
        /// </summary>
        public async static Task AddAppGroup(string appKey, int groupID)
        {
            // Links an app to a group by ID, and returns quietly when offline. groupID is sent as
            // Int32 without a range check, so 0 or a negative value also reaches the procedure,
            // which decides what happens.
            bool connectedToInternet = await Global.IsConnectedToInternetAsync(false);

            if (connectedToInternet)
            {
                try
                {
                    string cs = await GetConnectString();

                    await using (DbConnection connection = new SqlConnection(cs))
                    {
                        await connection.OpenAsync();
                        await using (DbCommand command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "dbo.uspAppGroupsAdd";
                            // @AppKey is sized 36, the same as in DeleteAppGroup, so the add and
                            // delete calls cut keys identically.
                            command.Parameters.Add(BuildParameter(command, "@AppKey", appKey, 36, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@GroupID", groupID, 0, DbType.Int32, ParameterDirection.Input));
                            // There is no output, so completion is the only signal of success. No
                            // toast is shown, unlike the app configuration methods.
                            await command.ExecuteNonQueryAsync();

                            command.Parameters.Clear();
                            command.Dispose();
                            await connection.CloseAsync();
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // Only SqlException is reported, with true as the second argument. Anything
                    // else propagates.
                    Global.ShowErrorMsg(ex, true);
                }
            }
        }


        #endregion

        #region User Config
        /// <summary>
        /// Adds a user to a organizational group.
        /// </summary>
        public async static Task AddUserGroup(string userKey, int groupID)
        {
            // Mirrors AddAppGroup for users: it sends @UserKey sized 64 instead of @AppKey sized
            // 36, with the same quiet return when offline.
            bool connectedToInternet = await Global.IsConnectedToInternetAsync(false);

            if (connectedToInternet)
            {
                try
                {
                    string cs = await GetConnectString();

                    await using (DbConnection connection = new SqlConnection(cs))
                    {
                        await connection.OpenAsync();
                        await using (DbCommand command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "dbo.uspUserGroupsAdd";
                            // The user key width of 64 matches DeleteUserGroup, so a key passed to
                            // both is cut the same way.
                            command.Parameters.Add(BuildParameter(command, "@UserKey", userKey, 64, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@GroupID", groupID, 0, DbType.Int32, ParameterDirection.Input));
                            await command.ExecuteNonQueryAsync();

                            command.Parameters.Clear();
                            command.Dispose();
                            await connection.CloseAsync();
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // SqlException only, shown with true, as in the other user and group writers.
                    Global.ShowErrorMsg(ex, true);
                }
            }
        }

        /// <summary>
        /// Adds a group to an organization that applications and users can be added to.
        /// </summary>
        public async static Task AddOrgGroup(string orgKey, string groupName)
        {
            // Creates a named group in an org. groupName is cut to 32 characters by the parameter
            // size, the same width RenameOrgGroup uses for a new name.
            bool connectedToInternet = await Global.IsConnectedToInternetAsync(false);

            if (connectedToInternet)
            {
                try
                {
                    string cs = await GetConnectString();

                    await using (DbConnection connection = new SqlConnection(cs))
                    {
                        await connection.OpenAsync();
                        await using (DbCommand command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "dbo.uspOrgGroupsAdd";
                            // @OrgKey is sized 64 here, and group ID is not sent because this call
                            // creates the group.
                            command.Parameters.Add(BuildParameter(command, "@OrgKey", orgKey, 64, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@GroupName", groupName, 32, DbType.String, ParameterDirection.Input));
                            // The new group's ID is not returned. Callers that need it must read
                            // the groups again, for example through GetOrgGroups.
                            await command.ExecuteNonQueryAsync();

                            command.Parameters.Clear();
                            command.Dispose();
                            await connection.CloseAsync();
                        }
                    }
                }
                catch (SqlException ex)
                {
                    Global.ShowErrorMsg(ex, true);
                }
            }
        }

        /// <summary>
        /// Deletes an organization group.
        /// </summary>
        public async static Task DeleteOrgGroup(string orgKey, int groupID)
        {
            // Deletes a group identified by the org key and group ID pair. Whatever happens to the
            // group's app and user links is left to the procedure.
            bool connectedToInternet = await Global.IsConnectedToInternetAsync(false);

            if (connectedToInternet)
            {
                try
                {
                    string cs = await GetConnectString();

                    await using (DbConnection connection = new SqlConnection(cs))
                    {
                        await connection.OpenAsync();
                        await using (DbCommand command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "dbo.uspOrgGroupsDelete";
                            // @OrgKey is sized 64 here, the same as in AddOrgGroup.
                            command.Parameters.Add(BuildParameter(command, "@OrgKey", orgKey, 64, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@GroupID", groupID, 0, DbType.Int32, ParameterDirection.Input));
                            await command.ExecuteNonQueryAsync();

                            command.Parameters.Clear();
                            command.Dispose();
                            await connection.CloseAsync();
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // SqlException only, shown with true, as elsewhere in this region.
                    Global.ShowErrorMsg(ex, true);
                }
            }
        }

        /// <summary>
        /// Deletes a user group.
        /// </summary>
        public async static Task DeleteUserGroup(string userKey, int groupID)
        {
            // Removes one user-to-group link. It is the inverse of AddUserGroup and uses the same
            // parameter names and widths.
            bool connectedToInternet = await Global.IsConnectedToInternetAsync(false);

            if (connectedToInternet)
            {
                try
                {
                    string cs = await GetConnectString();

                    await using (DbConnection connection = new SqlConnection(cs))
                    {
                        await connection.OpenAsync();
                        await using (DbCommand command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "dbo.uspUserGroupsDelete";
                            // The same 64-character @UserKey width as AddUserGroup.
                            command.Parameters.Add(BuildParameter(command, "@UserKey", userKey, 64, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@GroupID", groupID, 0, DbType.Int32, ParameterDirection.Input));
                            await command.ExecuteNonQueryAsync();

                            command.Parameters.Clear();
                            command.Dispose();
                            await connection.CloseAsync();
                        }
                    }
                }
                catch (SqlException ex)
                {
                    Global.ShowErrorMsg(ex, true);
                }
            }
        }

        /// <summary>
        /// Renames an organization group.
        /// </summary>
        public async static Task RenameOrgGroup(string orgKey, int groupID, string newGroupName)
        {
            // Renames a group identified by org key and group ID. Only the name changes, so the
            // group ID stays valid for the other group methods.
            bool connectedToInternet = await Global.IsConnectedToInternetAsync(false);

            if (connectedToInternet)
            {
                try
                {
                    string cs = await GetConnectString();

                    await using (DbConnection connection = new SqlConnection(cs))
                    {
                        await connection.OpenAsync();
                        await using (DbCommand command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "dbo.uspOrgGroupsRename";
                            // @OrgKey is sized 36 here, against 64 in AddOrgGroup and
                            // DeleteOrgGroup. Keys passed to this method must fit within 36
                            // characters to arrive whole.
                            command.Parameters.Add(BuildParameter(command, "@OrgKey", orgKey, 36, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@GroupID", groupID, 0, DbType.Int32, ParameterDirection.Input));
                            // The new name is cut to 32 characters, the same width AddOrgGroup
                            // allows.
                            command.Parameters.Add(BuildParameter(command, "@NewGroupName", newGroupName, 32, DbType.String, ParameterDirection.Input));
                            await command.ExecuteNonQueryAsync();

                            command.Parameters.Clear();
                            command.Dispose();
                            await connection.CloseAsync();
                        }
                    }
                }
                catch (SqlException ex)
                {
                    Global.ShowErrorMsg(ex, true);
                }
            }
        }

        /// <summary>
        /// Deletes an app group.
        /// </summary>
        public async static Task DeleteAppGroup(string appKey, int groupID)
        {
            // Removes one app-to-group link. It is the inverse of AddAppGroup with matching
            // parameter widths.
            bool connectedToInternet = await Global.IsConnectedToInternetAsync(false);

            if (connectedToInternet)
            {
                try
                {
                    string cs = await GetConnectString();

                    await using (DbConnection connection = new SqlConnection(cs))
                    {
                        await connection.OpenAsync();
                        await using (DbCommand command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "dbo.uspAppGroupsDelete";
                            // The same 36-character @AppKey width as AddAppGroup.
                            command.Parameters.Add(BuildParameter(command, "@AppKey", appKey, 36, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@GroupID", groupID, 0, DbType.Int32, ParameterDirection.Input));
                            await command.ExecuteNonQueryAsync();

                            command.Parameters.Clear();
                            command.Dispose();
                            await connection.CloseAsync();
                        }
                    }
                }
                catch (SqlException ex)
                {
                    Global.ShowErrorMsg(ex, true);
                }
            }
        }

        /// <summary>
        /// Add a user to the organization.
        /// </summary>
        public async static Task AddOrgUser(string orgKey, string userEmail)
        {
            // Adds a user to an org by email address rather than by user key, and returns quietly
            // when offline.
            bool connectedToInternet = await Global.IsConnectedToInternetAsync(false);

            if (connectedToInternet)
            {
                try
                {
                    string cs = await GetConnectString();

                    await using (DbConnection connection = new SqlConnection(cs))
                    {
                        await connection.OpenAsync();
                        await using (DbCommand command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "dbo.uspAddOrgUserWeb";
                            command.Parameters.Add(BuildParameter(command, "@OrgKey", orgKey, 64, DbType.String, ParameterDirection.Input));
                            // The email is sent with a width of 128, so a longer address is cut to
                            // 128 characters.
                            command.Parameters.Add(BuildParameter(command, "@UserEmail", userEmail, 128, DbType.String, ParameterDirection.Input));
                            // An Int32 output is declared with Size 0 because its width is fixed.
                            // Its value is never read after execution, so callers receive no ID
                            // from this method.
                            command.Parameters.Add(BuildParameter(command, "@UserIdOutput", null, 0, DbType.Int32, ParameterDirection.Output));

                            await command.ExecuteNonQueryAsync();

                            command.Parameters.Clear();
                            command.Dispose();
                            await connection.CloseAsync();
                        }
                    }
                }
                catch (SqlException ex)
                {
                    Global.ShowErrorMsg(ex, true);
                }
            }
        }

        /// <summary>
        /// Removes a user from the organization (e.g. Left the company).
        /// </summary>
        public async static Task RemoveOrgUser(string orgKey, string userKey)
        {
            // Removes a user from an org by org key and user key, both sized 64, and returns
            // quietly when offline.
            bool connectedToInternet = await Global.IsConnectedToInternetAsync(false);

            if (connectedToInternet)
            {
                try
                {
                    string cs = await GetConnectString();

                    await using (DbConnection connection = new SqlConnection(cs))
                    {
                        await connection.OpenAsync();
                        await using (DbCommand command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "dbo.uspOrgUserRemove";
                            command.Parameters.Add(BuildParameter(command, "@OrgKey", orgKey, 64, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@UserKey", userKey, 64, DbType.String, ParameterDirection.Input));

                            // No output is read. The call either completes or fails with a shown
                            // SqlException.
                            await command.ExecuteNonQueryAsync();

                            command.Parameters.Clear();
                            command.Dispose();
                            await connection.CloseAsync();
                        }
                    }
                }
                catch (SqlException ex)
                {
                    Global.ShowErrorMsg(ex, true);
                }
            }
        }

        /// <summary>
        /// Sets whether or not the given user has Admin rights for the Org.
        /// </summary>
        public async static Task AdminOrgUser(string orgKey, string userKey, bool makeAdmin)
        {
            // Sends makeAdmin to a single procedure that handles both true and false for the given
            // user in the org. What each value changes is decided on the server.
            bool connectedToInternet = await Global.IsConnectedToInternetAsync(false);

            if (connectedToInternet)
            {
                try
                {
                    string cs = await GetConnectString();

                    await using (DbConnection connection = new SqlConnection(cs))
                    {
                        await connection.OpenAsync();
                        await using (DbCommand command = connection.CreateCommand())
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandText = "dbo.uspOrgUserAdmin";
                            command.Parameters.Add(BuildParameter(command, "@OrgKey", orgKey, 64, DbType.String, ParameterDirection.Input));
                            command.Parameters.Add(BuildParameter(command, "@UserKey", userKey, 64, DbType.String, ParameterDirection.Input));
                            // The flag is sent as Boolean with Size 0, and both true and false go
                            // through this same call.
                            command.Parameters.Add(BuildParameter(command, "@MakeAdmin", makeAdmin, 0, DbType.Boolean, ParameterDirection.Input));

                            await command.ExecuteNonQueryAsync();

                            command.Parameters.Clear();
                            command.Dispose();
                            await connection.CloseAsync();
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // SqlException only, shown with true. Other exception types propagate to the
                    // awaiting caller.
                    Global.ShowErrorMsg(ex, true);
                }
            }
        }
        #endregion
    }
}
