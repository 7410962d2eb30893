/*
 * Moves zip packages between a local folder and Azure Blob Storage containers named after the
 * organization. BlobConnection builds connection strings, fetching account keys from Key Vault
 * when none is cached and caching them in Global. Download looks on the primary account first and
 * falls back to the secondary. It re-downloads only when the local copy is missing, forced, or
 * stamped with a different time than the blob, and offers the cached copy when offline. Upload
 * checks container and package size limits before replacing the blob. CheckControlledFolder
 * explains Windows Defender Controlled Folder Access when file access fails.
 */
using Ookii.Dialogs.Wpf;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace lorvaNia
{
    using Azure.Storage.Blobs;
    using Azure.Storage.Blobs.Models;
    using Azure.Storage.Blobs.Specialized;
    using Microsoft.Win32;

    public static class BlobHelper
    {
        /// <summary>
        /// Subfolder under the local path holding downloaded packages; it is created hidden.
        /// </summary>
        public static string zipPath = "ZipPackages";

        /// <summary>
        /// A null storageKey triggers a Key Vault lookup under the lowercased account name plus
        /// "-key", cached in the primary or secondary global per the flag so later calls skip the
        /// lookup; on failure it shows the error and returns an empty string, which the callers
        /// here pass straight to BlobServiceClient.
        /// </summary>
        public static async Task<string> BlobConnection(string storageAccount, string storageKey, bool primary)
        {
            try
            {
                if (storageKey is null)
                {
                    storageKey = await KeyVaultHelper.GetSecret(storageAccount.ToLower() + "-key", Global.LogEventsTypes.GetStoreKey);
                    if (primary)
                    {
                        Global.primaryStorageKey = storageKey;
                    }
                    else
                    {
                        Global.secondaryStorageKey = storageKey;
                    }
                }
                // Targets the public Azure endpoint suffix core.windows.net over HTTPS.
                return "DefaultEndpointsProtocol=https;AccountName=" + storageAccount + ";AccountKey=" + storageKey + ";EndpointSuffix=core.windows.net";
            }
            catch (Exception ex)
            {
                Global.ShowErrorMsg(ex);
                return string.Empty;
            }
        }

        public static async Task<DownloadResults> Download(string orgContainerName, string localPath, string fileName, bool forceDownload = false)
        {
            // These defaults mean nothing new and no path; every failure path returns them
            // unchanged, so an empty DownloadPath tells the caller nothing is usable.
            var downloadResults = new DownloadResults() { NewDownload = false, DownloadPath = string.Empty };
            var zipDir = Path.Combine(localPath, zipPath);

            // if we're offline then return existing file if we have one
            if (await Global.IsConnectedToInternetAsync(false))
            {
                try
                {
                    makeFolder(localPath);
                    makeFolder(zipDir, true);
                    // From here zipDir is the full file path, not the folder.
                    zipDir = Path.Combine(zipDir, fileName);

                    var connectionString = await BlobConnection(Global.primaryStorageName, Global.primaryStorageKey, true);

                    // Lowercased because Azure container names must be lowercase.
                    var containerClient = new BlobServiceClient(connectionString).GetBlobContainerClient(orgContainerName.ToLower());
                    BlobClient blobClient = containerClient.GetBlobClient(fileName);
                    bool blobExists;
                    // Any exception while checking the primary account counts as not found, so the
                    // secondary account is tried.
                    try
                    {
                        blobExists = blobClient.Exists();
                    }
                    catch
                    {
                        blobExists = false;
                    }

                    if (!blobExists)
                    {
                        var secondaryConnectionString = await BlobConnection(Global.secondaryStorageName, Global.secondaryStorageKey, false);
                        containerClient = new BlobServiceClient(secondaryConnectionString).GetBlobContainerClient(orgContainerName.ToLower());
                        blobClient = containerClient.GetBlobClient(fileName);
                        // Unlike the primary check, errors here are not caught locally and reach
                        // the outer catch.
                        if (!blobClient.Exists())
                        {
                            MessageBox.Show("This file is not found in the secure storage for this organization.", Global.AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return downloadResults;
                        }
                    }
                    var blobDate = blobClient.GetProperties().Value.LastModified;
                    // For a missing file this returns a placeholder time rather than throwing; the
                    // File.Exists test below covers that case.
                    var fileDate = (DateTimeOffset)File.GetLastWriteTimeUtc(zipDir);

                    // Each download stamps the file with the blob's LastModified, so equal times
                    // mean unchanged; if the blob is uploaded again, its LastModified moves and
                    // the next call downloads it again.
                    if (forceDownload || !File.Exists(zipDir) || fileDate != blobDate)
                    {
                        if (File.Exists(zipDir))
                        {
                            // Deleted first because File.OpenWrite does not truncate an existing
                            // file, so a shorter download would otherwise leave old trailing
                            // bytes.
                            File.Delete(zipDir);
                        }

                        using BlobDownloadInfo download = blobClient.Download();
                        using (FileStream downloadFileStream = File.OpenWrite(zipDir))
                        {
                            await download.Content.CopyToAsync(downloadFileStream);
                            downloadFileStream.Close();
                        }
                        // Stamps the file with the blob's time so the comparison above matches on
                        // the next call.
                        File.SetLastWriteTimeUtc(zipDir, blobDate.DateTime);
                        downloadResults.NewDownload = true;
                    }
                    downloadResults.DownloadPath = zipDir;
                    return downloadResults;
                }
                catch (Exception ex)
                {
                    // These two exceptions may come from Controlled Folder Access blocking the
                    // write; the check shows guidance only when that feature is on and this
                    // executable is not allowed.
                    if (ex is FileNotFoundException || ex is UnauthorizedAccessException)
                    {
                        CheckControlledFolder();
                        return downloadResults;
                    }
                    Global.ShowErrorMsg(ex);
                    return downloadResults;
                }
            }
            else if (File.Exists(Path.Combine(zipDir, fileName)))
            {
                // Defaults to No; only Yes sets DownloadPath, and NewDownload stays false.
                var msg = MessageBox.Show("We don't seem to have any internet.  Do you want to use the last downloaded file?", Global.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (msg == MessageBoxResult.Yes)
                {
                    downloadResults.DownloadPath = Path.Combine(zipDir, fileName);
                }
                return downloadResults;
            }
            else
            {
                MessageBox.Show("We don't seem to have any internet.", Global.AppTitle);
                return downloadResults;
            }
        }

        /// <summary>
        /// Returns the new blob's LastModified, or null when a size limit is hit or anything fails;
        /// the wait cursor is reset on every path.
        /// </summary>
        public static async Task<DateTime?> Upload(string storageName, string storageKey, string orgContainerName, FileInfo localFile, bool primary)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                var connectionString = await BlobConnection(storageName, storageKey, primary);

                var containerClient = new BlobServiceClient(connectionString).GetBlobContainerClient(orgContainerName.ToLower());
                containerClient.CreateIfNotExists();

                // max storage limit check
                if (ContainerAtMaxSize(containerClient) || PackageAtMaxSize(localFile.FullName))
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    return null;
                }

                // delete blob
                var blob = containerClient.GetBlobClient(localFile.Name);
                // The old blob with the same name is removed first because the container's
                // UploadBlob fails when the blob already exists.
                blob.DeleteIfExists();

                // The whole file is read into memory; PackageAtMaxSize has already refused files
                // over Global.maxFileMB.
                Stream uploadFileStream = new MemoryStream(File.ReadAllBytes(localFile.FullName));
                containerClient.UploadBlob(localFile.Name, uploadFileStream);
                Mouse.OverrideCursor = Cursors.Arrow;
                return blob.GetProperties().Value.LastModified.DateTime;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                Global.ShowErrorMsg(ex);
                return null;
            }
        }

        /// <summary>
        /// Sums ContentLength over every blob in the container, logs the total in MB, and compares
        /// the GB figure with Global.maxContainerGB; for example, 6,442,450,944 bytes logs as 6144
        /// MB and counts as 6.0 GB.
        /// </summary>
        public static bool ContainerAtMaxSize(BlobContainerClient containerClient)
        {
            long totalBytes = 0;
            foreach (var blob in containerClient.GetBlobs())
            {
                totalBytes += (int)blob.Properties.ContentLength;
            }
            // Integer division truncates, so 1,572,864 bytes (1.5 MB) logs as 1 MB.
            Global.LogEvent("Storage usage: " + (totalBytes / 1024 / 1024).ToString() + " MB", false);
            var gb = (float)totalBytes / 1024 / 1024 / 1024;
            if (gb > Global.maxContainerGB)
            {
                Global.ShowInfoMsg("Your container is " + gb.ToString("#.##") + " GB which exceeds the max storage capacity of 5 GB per organization.  Please remove any old deployment Zip packages.", "Exceeded Storage Container Limit", TaskDialogIcon.Warning, false, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A missing file returns false, so only an existing file over Global.maxFileMB is refused;
        /// for example, 31,457,280 bytes is 30 MB.
        /// </summary>
        public static bool PackageAtMaxSize(string filePath)
        {
            var file = new FileInfo(filePath);
            if (file.Exists)
            {
                var mb = (float)file.Length / 1024 / 1024;
                if (mb > Global.maxFileMB)
                {
                    Global.ShowInfoMsg("Your deployment package is " + mb.ToString("#.##") + " MB which exceeds the max deployment package of 20 MB.  Please make sure your deployment package is a compressed Zip file.", "Exceeded Deployment Package Limit", TaskDialogIcon.Warning, false, false);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows instructions only when the Defender policy value is 1 and this executable's path
        /// has no entry under AllowedApplications.
        /// </summary>
        public static void CheckControlledFolder()
        {
            var registrayPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows Defender\Windows Defender Exploit Guard\Controlled Folder Access";
            // GetValue returns null when the key is absent, and the int? cast makes that unequal
            // to 1.
            if ((Registry.GetValue(registrayPath, "EnableControlledFolderAccess", 0) as int?) == 1)
            {
                var appPath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                // 99 is the default returned when no value exists for this path.
                var registryApp = Registry.GetValue(registrayPath + "\\AllowedApplications", appPath, 99) as int? ?? 99;
                if (registryApp == 99)
                {
                    using (TaskDialog dialog = new())
                    {
                        dialog.WindowTitle = Global.AppTitle;
                        dialog.MainIcon = TaskDialogIcon.Shield;
                        dialog.MainInstruction = "Controlled Folder Access Required";
                        dialog.Content = "This system has Controlled Folder Access enabled.  You must allow the " + Global.AppName + " client app in Windows Security.  Press Show Details for more information.";
                        dialog.ExpandedInformation = "Setting > Windows Security > Virus & threat protection > Manage ransomware protection > Allow an app through Controlled folder access > + Add an allowed app > Recently blocked app, then select appLauncherClient.exe from the list (you might also allow msaccess.exe and conhost.exe).";
                        dialog.ExpandedControlText = "Hide Details";
                        dialog.CollapsedControlText = "Show Details";
                        dialog.Width = 250;
                        TaskDialogButton okButton = new(ButtonType.Ok);
                        dialog.Buttons.Add(okButton);
                        dialog.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Creates the folder only if it is absent, and the hidden attribute is applied only on
        /// creation, so an existing visible folder stays visible.
        /// </summary>
        private static void makeFolder(string localPath, bool makeHidden = false)
        {
            if (!Directory.Exists(localPath))
            {
                var di = Directory.CreateDirectory(localPath);
                if (makeHidden)
                {
                    di.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                }
            }
        }
    }
}
