using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Services.FileSystem;
using System;
using System.Windows;

namespace CalneVio.Common.Utils
{ 
  /// <summary>
  /// File and folder opening that reports failures by message box or return value instead of
  /// exceptions, plus process lookup by name.
  /// </summary>
  public static class ProcessHelper
  {
    /// <summary>
    /// Starts a process explicitly with the IFilePath and ignores Exceptions.
    /// This methods can be used to open a file in an external program
    /// </summary>
    /// <param name="filePath">Path to File</param>
    public static void StartProcess(IFilePath filePath)
    {
      try
      {
        // File-not-found and disposed errors are dropped silently, as are Win32 errors other than
        // 1155.
        filePath.StartProcess();
      }
      catch (FileNotFoundException)
      { }
      catch (ObjectDisposedException)
      { }
      catch (Win32Exception w32Exception)
      {
        if (w32Exception.NativeErrorCode == 1155) //No application is associated with the file
        {
          // This shows the Windows "Open with" dialog for the file instead of failing.
          Process.Start(new ProcessStartInfo("rundll32.exe") 
            { Arguments = "shell32.dll, OpenAs_RunDLL " + filePath.OriginalPath } );
        }
      }
      catch (DftpNotImplementedException)
      {
        // For this exception the user gets a warning explaining the file cannot be opened this
        // way.
        ShowWarningMessage(Language.DFTPOpenFileMessage, Language.DFTPOpenFileExplanation);
      }
    }    
    
    /// <summary>
    /// Tries to open the selected folder path in a Explorer.
    /// Any Exception is ignored and the return value is false.
    /// </summary>
    /// <param name="folderPath">Path to Folder.</param>
    /// <returns>true if successful.</returns>
    public static bool TryOpenFolderInExplorer(IFolderPath folderPath)
    {
      try
      {
        folderPath.OpenFolderInExplorer();
        return true;
      }
      catch (Exception)
      {
        // Every failure gives false, and no message is shown.
        return false;
      }
    }

    /// <summary>
    /// Tries to open the selected folder path in a Explorer.
    /// if an Exception occurs a messagebox is shown.
    /// </summary>
    /// <param name="folderPath">Path to Folder.</param>
    public static void OpenFolderInExplorer(IFolderPath folderPath)
    {
      try
      {
        folderPath.OpenFolderInExplorer();
      }
      catch (Exception)
      {
        ShowWarningMessage(Language.FolderUnavailableLabel, Language.FolderUnavailableMessage);
      }
    }

    private static void ShowWarningMessage(string label, string message)
    {
      var dsViewModel = new DesktopMessageBoxViewModel(MessageBoxButton.OK)
      {
        MessageText = label,
        ExplanationText = message,
        Image = "/CalneVio.Common;Component/Resources/warning.png",
      };
      dsViewModel.SetDialogStyle(DialogStyle.NoBanner);
      // The notifier is resolved from the container on each call. The box is raised
      // asynchronously, so this method returns before the user dismisses it.
      var viewResultsDialogNotifier = DesktopApplication.Resolver.Resolve<DialogMessageNotifier>();
      viewResultsDialogNotifier.RaiseDesktopMessageBoxAsync(dsViewModel);
    }

    /// <summary>
    /// tests if a process with the processName is running.
    /// </summary>
    /// <param name="processName">the process name.</param>
    /// <returns>true if a process with the given name is running.</returns>
    public static bool IsProcessRunning(string processName)
    {
      // Disposing the list here releases the matched Process objects once the count is known.
      using (var processList = GetProcessesByName(processName))
      {
        if (processList.Count > 0)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Gets all process with the given name.
    /// </summary>
    /// <param name="processName">the process name.</param>
    /// <returns>all process with the given name. Empty if no process is available.</returns>
    public static DisposableList<Process> GetProcessesByName(string processName)
    {
      // Matching is case-insensitive on ProcessName, which has no ".exe" suffix. The caller owns
      // the returned list and must dispose it. Non-matching processes are collected and disposed
      // before returning.
      var processList = Process.GetProcesses();
      var gefundeneListe = new DisposableList<Process>();

      using (var restliste = new DisposableList<Process>())
      {
        foreach (var process in processList)
        {
          if (process.ProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase))
          {
            gefundeneListe.Add(process);
          }
          else
          {
            restliste.Add(process);
          }
        }
      }

      return gefundeneListe;
    }
  }
}
