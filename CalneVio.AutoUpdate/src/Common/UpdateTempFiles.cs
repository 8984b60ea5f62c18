/*
 * Coordinates the AutoUpdate and BBLink processes through marker files in the application data
 * folder, and stores the pending update there as XML. CreateUpdateInfo writes the update's details
 * to Manifest.update and then recreates Available.update, and GetUpdateInfo parses the manifest
 * back into an UpdateDwonloadInfo. FileWatch lets each side run UpdateCheckAction when the other
 * side's marker is created. BBLinkCheckUpdate recreates the startup marker that the AutoUpdate
 * side watches for. Most file deletes first go through WaitForFileToUnlock, which polls for about
 * ten seconds while another process holds the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using CalneVio.Common.Constants;
using System.IO;
using System.Xml;
using System.Threading;

namespace CalneVio.AutoUpdate.Common
{
    public class UpdateTempFiles
    {
        /// <summary>
        /// Runs on a thread-pool thread each time the watched marker is created; null means no
        /// action.
        /// </summary>
        public FileWatcherAction UpdateCheckAction { get; set; }
        
        /// <summary>
        /// Holds the XML written by CreateUpdateInfo and read by GetUpdateInfo.
        /// </summary>
        public static readonly String Manifest = "Manifest.update";
        /// <summary>
        /// An empty marker, recreated after the manifest is written; BBLink watches for it and
        /// UpdateAvaialbe tests for it.
        /// </summary>
        public static readonly String UpdateAvailable = "Available.update";
        /// <summary>
        /// An empty marker created by BBLinkCheckUpdate; the AutoUpdate side watches for it and
        /// deletes it after reacting.
        /// </summary>
        public static readonly String BBLinkSartup = "BBLinkStartup.update";

        /// <summary>
        /// Picks which marker FileWatch watches, and whether OnFileCreated deletes the startup
        /// marker.
        /// </summary>
        private UpdateProcess _process;

        private System.IO.FileSystemWatcher _watcher;

        public UpdateTempFiles(UpdateProcess process)
        {
            _process = process;
        }

        /// <summary>
        /// True only when the Available marker exists; a failed check is logged and reads as false.
        /// </summary>
        public bool UpdateAvaialbe()
        {
            Boolean exist = false;
            String updateFilePath = Path.Combine(ConstantFolders.ApplicationData.OriginalPath, UpdateAvailable);
            try
            {
                exist = File.Exists(updateFilePath);
            }
            catch(Exception e)
            {
                LogService.Logger.Error("Error for checking if file available.", e);
            }
            return exist;
        }

        /// <summary>
        /// The marker goes first, so UpdateAvaialbe turns false even if the manifest cannot be
        /// removed.
        /// </summary>
        public void UpdateFinish()
        {
            DeleteFile(UpdateAvailable);
            DeleteFile(Manifest);
        }

        /// <summary>
        /// Names are relative to the application data folder. A missing file passes the wait and
        /// File.Delete ignores it; a file still locked after the wait is left in place.
        /// </summary>
        private void DeleteFile(string fileName)
        {
            String filePath = Path.Combine(ConstantFolders.ApplicationData.OriginalPath, fileName);
            try
            {
                if (WaitForFileToUnlock(filePath))
                {
                    File.Delete(filePath);
                }
                else
                {
                    LogService.Logger.ErrorFormat("Error delete the file ({0}), The file is locked.",filePath);
                }
            }
            catch (Exception e)
            {
                LogService.Logger.ErrorFormat("Error delete the file ({0}), exception: {1}.",filePath,e.Message);
            }
        }

        /// <summary>
        /// AutoUpdate watches for the companion's startup marker, and BBLink watches for the update
        /// marker. The watcher is kept in a field, so it stays alive after this method returns.
        /// </summary>
        public void FileWatch()
        {
            // Each process watches the other side's marker, never its own.
            string file = _process == UpdateProcess.AutoUpdate ? BBLinkSartup : UpdateAvailable;
            try
            {
                // The watcher is stored before it is configured, so the field holds it even if a
                // later setup step throws.
                System.IO.FileSystemWatcher watcher = new System.IO.FileSystemWatcher();
                _watcher = watcher;
                watcher.Path = ConstantFolders.ApplicationData.OriginalPath;

                // FileName is the filter that reports creations. Only Created is handled, so a
                // marker that is just rewritten in place raises nothing.
                watcher.NotifyFilter = System.IO.NotifyFilters.FileName
                                        | System.IO.NotifyFilters.LastWrite
                                        | System.IO.NotifyFilters.LastAccess;

                // The filter is the exact marker name, so other files in the folder are ignored.
                watcher.Filter = file;
                watcher.EnableRaisingEvents = true;

                watcher.Created += new System.IO.FileSystemEventHandler(OnFileCreated);

                watcher.Error += new System.IO.ErrorEventHandler(WatcherError);
            }
            catch (Exception e) 
            {
                LogService.Logger.Error("Error setting the filewatcher.", e);
            }
        }

        /// <summary>
        /// A watcher failure, such as an overflowing event buffer, is logged and nothing else is
        /// done.
        /// </summary>
        private void WatcherError(object source, System.IO.ErrorEventArgs e)
        {
            Exception error = e.GetException();
            LogService.Logger.Error("A FileSystemWatcher error has occurred: " + error.Message);
        }

        /// <summary>
        /// Runs the callback first. On the AutoUpdate side the startup marker is then deleted, so
        /// the next BBLinkCheckUpdate creates it anew and raises Created again.
        /// </summary>
        private void OnFileCreated(object source, System.IO.FileSystemEventArgs e)
        {
            if (UpdateCheckAction != null)
            {
                UpdateCheckAction();
            }

            if (_process == UpdateProcess.AutoUpdate)
            {
                DeleteFile(BBLinkSartup);
            }
        }

        /// <summary>
        /// Deletes every *.update file in the folder, so the manifest and both markers go too; a
        /// file still locked after the wait is skipped and logged.
        /// </summary>
        public static void CleanWatchFiles()
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(ConstantFolders.ApplicationData.OriginalPath);
                FileInfo[] files = dir.GetFiles("*.update");
                foreach (FileInfo fileInfo in files)
                {
                    if(WaitForFileToUnlock(fileInfo.FullName))
                    {
                        fileInfo.Delete();
                    }
                    else
                    {
                        LogService.Logger.Info("Could not delete temporary file: " + fileInfo.FullName + " because it is locked.");
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.Info("Could not delete temporary .update files ", ex);
            }
        }

        /// <summary>
        /// Removes the Updates root with every GUID folder under it; a missing folder throws, and
        /// the error is only logged.
        /// </summary>
        public static void CleanDwonloadFiles()
        {
            try
            {
                Directory.Delete(Path.Combine(ConstantFolders.ApplicationData.OriginalPath, "Updates"), true);
            }
            catch(Exception e)
            {
                LogService.Logger.Info("Could not delete download directory", e);
            }
        }

        /// <summary>
        /// Returns true at once for a missing file; otherwise it tries an exclusive read-write
        /// open. Example: if every open fails, the first 100 failures each sleep 100 ms and the
        /// 101st returns false, about ten seconds in all.
        /// </summary>
        public static bool WaitForFileToUnlock(String filePathName)
        {
            int tryCount = 0;

            while (true)
            {
                tryCount++;
                try
                {
                    if (!File.Exists(filePathName))
                    {
                        LogService.Logger.Info("Trying to check if file name: " + filePathName + " is locked. It is not existed.");
                        return true;
                    }
                    LogService.Logger.Error("Trying to check if file name: " + filePathName + " is locked. Try #" + tryCount);
                    // FileShare.None makes the open fail while any other handle is open on the
                    // file; ReadByte on an empty file returns -1 without throwing.
                    using (var stream = new FileStream(filePathName, FileMode.Open, FileAccess.ReadWrite, FileShare.None, 100))
                    {
                        stream.ReadByte();
                        // Closing before the break releases the handle, so the caller can delete
                        // or rewrite the file.
                        stream.Close();
                        break;
                    }
                }
                catch (Exception)
                {
                    if (tryCount > 100)
                    {
                        return false;
                    }
                }
                System.Threading.Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// Clears every marker and the manifest first, so a pending update notice is dropped. It
        /// then creates BBLinkStartup.update so the AutoUpdate watcher sees a Created event.
        /// </summary>
        public static void BBLinkCheckUpdate()
        {
            CleanWatchFiles();

            String filePathName = Path.Combine(ConstantFolders.ApplicationData.OriginalPath, BBLinkSartup);
            try
            {
                // The file normally exists here only if CleanWatchFiles could not delete it. If
                // this delete also fails, File.Create below truncates the file or throws into the
                // catch.
                if(File.Exists(filePathName))
                {
                    if(WaitForFileToUnlock(filePathName))
                    {
                        File.Delete(filePathName);
                    }
                    else
                    {
                        LogService.Logger.Error("The update temp file is locked, can't be updated.");
                    }
                }
                //if it is not exist it will be created.
                using (var stream = File.Create(filePathName))
                {
                    stream.Close();
                    
                }
            }
            catch (Exception e)
            {
                LogService.Logger.Error("Could not create temporary .update file", e);
            }
        }

        /// <summary>
        /// Builds the manifest by hand, and its element names must match what GetUpdateInfo looks
        /// up. SecurityElement.Escape turns &lt;, &gt;, &amp;, quotes and apostrophes into
        /// entities; for a null value it returns null, which appends nothing and leaves an empty
        /// element.
        /// </summary>
        public static void CreateUpdateInfo(UpdateDwonloadInfo downloadInfo, bool downloaded)
        {
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><UpdateFiles>");

            xml.Append("<Dwonloaded>");
            xml.Append(downloaded?"true":"false");
            xml.Append("</Dwonloaded>");

            xml.Append("<GUID>");
            xml.Append(SecurityElement.Escape(downloadInfo.GUID));
            xml.Append("</GUID>");

            xml.Append("<Version>");
            xml.Append(SecurityElement.Escape(downloadInfo.Version));
            xml.Append("</Version>");

            xml.Append("<Description>");
            xml.Append(SecurityElement.Escape(downloadInfo.Description));
            xml.Append("</Description>");


            // With no files the Files element is left out, and GetUpdateInfo then leaves
            // FileInfoList null.
            if (downloadInfo.FileInfoList != null && downloadInfo.FileInfoList.Count > 0)
            {

                xml.Append("<Files>");
                foreach (UpdateFileInfo info in downloadInfo.FileInfoList)
                {
                    xml.Append("<File>");

                    xml.Append("<Downloaded>");
                    xml.Append(info.Downloaded ? "true" : "false");
                    xml.Append("</Downloaded>");

                    xml.Append("<Folder>");
                    xml.Append(SecurityElement.Escape(info.Folder));
                    xml.Append("</Folder>");

                    xml.Append("<LocalName>");
                    xml.Append(SecurityElement.Escape(info.LocalName));
                    xml.Append("</LocalName>");

                    xml.Append("<RemotePath>");
                    xml.Append(SecurityElement.Escape(info.RemotePath));
                    xml.Append("</RemotePath>");
                    
                    xml.Append("</File>");
                }
                xml.Append("</Files>");
            }

            xml.Append("</UpdateFiles>");
            try
            {
                string manifestPath = Path.Combine(ConstantFolders.ApplicationData.OriginalPath, UpdateTempFiles.Manifest);
                string updatePath = Path.Combine(ConstantFolders.ApplicationData.OriginalPath, UpdateTempFiles.UpdateAvailable);

                // if it is not exist it will be created.
                if (WaitForFileToUnlock(manifestPath))
                {
                    // The manifest is written in full before the marker is recreated, so a BBLink
                    // watcher that fires on the marker finds the complete manifest.
                    File.Delete(manifestPath);
                    File.WriteAllText(manifestPath, xml.ToString());

                    if (WaitForFileToUnlock(updatePath))
                    {
                        // Deleted and created again rather than left in place, so the other side's
                        // FileWatch gets a Created event even if the marker already existed.
                        File.Delete(updatePath);
                        using (var stream = File.Create(updatePath))
                        {
                            stream.Close();
                        }
                    }
                    else
                    {
                        LogService.Logger.Error("The update temp file is locked, can't be updated.");
                    }
                }
                else
                {
                    LogService.Logger.Error("The update xml file is locked, can't be updated.");
                }
            }
            catch (Exception e)
            {
                LogService.Logger.Error("Could not create temporary .update file", e);
            }

        }

        /// <summary>
        /// Returns null when the manifest is missing, empty or not valid XML. Missing elements
        /// leave their properties at their defaults.
        /// </summary>
        public static UpdateDwonloadInfo GetUpdateInfo()
        {
            String manifestPath = Path.Combine(ConstantFolders.ApplicationData.OriginalPath, UpdateTempFiles.Manifest);
            String manifestContents = null;
            try
            {
                // A read failure is logged and then handled like an empty manifest.
                manifestContents = File.ReadAllText(manifestPath);
            }
            catch (Exception e)
            {
                LogService.Logger.Error("Could not read update manifest file", e);
            }
            if (String.IsNullOrEmpty(manifestContents))
            {
                LogService.Logger.Error("The update manifest is not available.");
                return null;
            }
            
            UpdateDwonloadInfo downLoadInfo = new UpdateDwonloadInfo();
            XmlDocument doc = new XmlDocument();
            // With no resolver, DTDs and external entities in the manifest are not fetched.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(manifestContents);
                // GetElementsByTagName searches the whole document, and the first match wins.
                XmlNodeList nodeGUID = doc.GetElementsByTagName("GUID");
                if (nodeGUID.Count > 0)
                {
                    downLoadInfo.GUID = nodeGUID[0].InnerText;
                }

                XmlNodeList nodeVersion = doc.GetElementsByTagName("Version");
                if (nodeVersion.Count > 0)
                {
                    downLoadInfo.Version = nodeVersion[0].InnerText;
                }

                XmlNodeList nodeDwonloaded = doc.GetElementsByTagName("Dwonloaded");
                if (nodeDwonloaded.Count > 0)
                {
                    // The match is case-sensitive: "True" gives false.
                    downLoadInfo.Downloaded = string.Equals("true",nodeDwonloaded[0].InnerText) ? true : false;
                }

                XmlNodeList nodeDescription = doc.GetElementsByTagName("Description");
                if (nodeDescription.Count > 0)
                {
                    downLoadInfo.Description = nodeDescription[0].InnerText;
                }



                // Matches only elements named exactly File, not the Files wrapper.
                XmlNodeList nodeFiles = doc.GetElementsByTagName("File");
                if (nodeFiles.Count > 0)
                {
                    downLoadInfo.FileInfoList = new List<UpdateFileInfo>();
                    for (int i = 0; i < nodeFiles.Count; i++)
                    {
                        UpdateFileInfo fileInfo = new UpdateFileInfo();
                        // The indexer returns the first child element with that name, or null,
                        // which leaves the field at its default.
                        XmlNode nodeIsDwonloaded = nodeFiles[i]["Downloaded"];
                        if (nodeIsDwonloaded != null)
                        {
                            String strIsDwonloaded = nodeIsDwonloaded.InnerText;
                            if (!string.IsNullOrEmpty(strIsDwonloaded) && strIsDwonloaded.Equals("true"))
                            {
                                fileInfo.Downloaded = true;
                            }
                            else
                            {
                                fileInfo.Downloaded = false;
                            }
                        }

                        XmlNode nodeFolder = nodeFiles[i]["Folder"];
                        if (nodeFolder != null)
                        {
                            fileInfo.Folder = nodeFolder.InnerText;
                        }
                        XmlNode nodeLocalName = nodeFiles[i]["LocalName"];
                        if (nodeLocalName != null)
                        {
                            fileInfo.LocalName = nodeLocalName.InnerText;
                        }
                        XmlNode nodeRemotePath = nodeFiles[i]["RemotePath"];
                        if (nodeRemotePath != null)
                        {
                            fileInfo.RemotePath = nodeRemotePath.InnerText;
                        }

                        downLoadInfo.FileInfoList.Add(fileInfo);
                    }
                }
            }
            catch (System.Xml.XmlException xEx)
            {
                LogService.Logger.Error("The update manifest is invalid.", xEx);
                return null;
            }
            catch (Exception e)
            {
                LogService.Logger.Error("Loading data from update manifest failed.", e);
                return null;
            }

            return downLoadInfo;
        }
    }
    /// <summary>
    /// Selects the role in FileWatch: AutoUpdate watches BBLinkStartup.update and deletes it after
    /// reacting, while BBLink watches Available.update.
    /// </summary>
    public enum UpdateProcess
    {
        AutoUpdate,
        BBLink
    }
}
