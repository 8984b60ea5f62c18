/*
 * Lists, adds and removes folders in a named Windows shell library through the Windows API Code
 * Pack ShellLibrary type. Every operation first calls GetShellLibrary. That method returns null
 * when WindowsLibraries reports the platform unsupported. Otherwise it loads the named library,
 * and if loading throws or yields null it creates an empty one instead. Each library obtained this
 * way is disposed by the method that asked for it. Exceptions from the shell are logged at Debug
 * level through the shared logger and turned into results or skipped, and a failed folder add is
 * retried once after a short pause.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using Torrora.Common.Filesystem;
using CalneVio.Services.Logging;
using Microsoft.WindowsAPICodePack.Shell;

namespace Torrora.Application.Utilities
{
    /// <summary>
    /// Outcome of AddFolderToLibrary; UnexpectedFailure covers both a library that could not be
    /// obtained and an add that failed twice.
    /// </summary>
    public enum ShellLibraryAddResult
    {
        Success,
        FolderAlreadyExists,
        UnexpectedFailure
    }

    public class ShellLibraryHelper
    {
        /// <summary>
        /// Shared by all methods for Debug-level messages about shell library failures.
        /// </summary>
        public static readonly ILog Logger = PlatformLogService.GetLogger("CalneVio.Media");

        /// <summary>
        /// As an iterator it does nothing until enumerated, and the library stays open until
        /// enumeration finishes or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<IFolderPath> GetShellLibraryFolders(string libraryType)
        {
            if (!WindowsLibraries.IsPlatformSupported)
            {
                yield break;
            }

            using (var shellLibrary = ShellLibraryHelper.GetShellLibrary(libraryType, true))
            {
                if (shellLibrary == null)
                {
                    yield break;
                }

                foreach (var folder in shellLibrary)
                {
                    var folderPath = WindowsLibraries.GetFolderPath(folder);

                    // Folders that WindowsLibraries cannot map to a path are skipped, and the
                    // listing carries on with the rest.
                    if (folderPath == null)
                    {
                        continue;
                    }

                    yield return folderPath;
                }
            }
        }


        public static Microsoft.WindowsAPICodePack.Shell.ShellLibrary GetShellLibrary(
            string libraryType, bool isReadOnly)
        {
            if (!WindowsLibraries.IsPlatformSupported)
            {
                return null;
            }

            Microsoft.WindowsAPICodePack.Shell.ShellLibrary shellLibrary = null;
            try
            {
                shellLibrary = Microsoft.WindowsAPICodePack.Shell.ShellLibrary.Load(libraryType, isReadOnly);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
                Logger.Debug(string.Format("Error reading Win7 library: {0}", libraryType));
            }

            // The fallback runs after a failed load as well as a null one, and it does not use
            // isReadOnly, so a read-only request can still create a library.
            if (shellLibrary == null)
            {
                try
                {
                    shellLibrary = CreateEmptyLibrary(libraryType);
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex.Message);
                    Logger.Debug(string.Format("Error reading Win7 library: {0}", libraryType));
                }
            }

            // Null only when the platform is unsupported or both load and create failed; the
            // caller owns the returned library and must dispose it.
            return shellLibrary;
        }

        public static ShellLibraryAddResult AddFolderToLibrary(
            string associatedShellLibrary, string folderPath)
        {
            using (var shellLibrary = ShellLibraryHelper.GetShellLibrary(associatedShellLibrary, false))
            {
                if (shellLibrary == null)
                {
                    return ShellLibraryAddResult.UnexpectedFailure;
                }

                // Checked before adding, so an existing folder is reported as FolderAlreadyExists
                // and never reaches Add.
                if (shellLibrary.Contains(folderPath))
                {
                    return ShellLibraryAddResult.FolderAlreadyExists;
                }

                var shellLibraryAddResult = ShellLibraryAdd(shellLibrary, folderPath);

                // One retry after 200 ms on the same library instance; the second result is
                // returned whatever it is.
                if (shellLibraryAddResult == ShellLibraryAddResult.UnexpectedFailure)
                {
                    Thread.Sleep(200);
                    shellLibraryAddResult = ShellLibraryAdd(shellLibrary, folderPath);
                }

                return shellLibraryAddResult;
            }
        }

        private static ShellLibraryAddResult ShellLibraryAdd(
            Microsoft.WindowsAPICodePack.Shell.ShellLibrary shellLibrary, string folderPath)
        {
            try
            {
                // Any exception is logged and mapped to UnexpectedFailure, so AddFolderToLibrary
                // can decide whether to retry.
                shellLibrary.Add(folderPath);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
                Logger.Debug(string.Format("Error adding folder: {0}", folderPath));
                return ShellLibraryAddResult.UnexpectedFailure; 
            }

            return ShellLibraryAddResult.Success;
        }

        public static void RemoveFolderFromLibrary(
            string associatedShellLibrary, string folderPath)
        {
            using (var shellLibrary = ShellLibraryHelper.GetShellLibrary(associatedShellLibrary, false))
            {
                try
                {
                    // If no library was obtained, this call on null throws inside the try and is
                    // logged like any other removal failure; the caller gets no result either way.
                    shellLibrary.Remove(folderPath);
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex.Message);
                    Logger.Debug(string.Format("Error removing folder: {0}", folderPath));
                }
            }
        }

        public static Microsoft.WindowsAPICodePack.Shell.ShellLibrary CreateEmptyLibrary(
            string associatedShellLibrary)
        {
            // The second argument is passed as false, so an existing library is never overwritten.
            var shellLibrary = new Microsoft.WindowsAPICodePack.Shell.ShellLibrary(
                associatedShellLibrary, false);

            return shellLibrary;
        }
    }
}
