/*
 * Gets a video thumbnail by running a thumbnail executable next to this assembly, which writes a
 * bitmap into the desktop thumbnail cache folder under the video id. The static constructor
 * resolves the executable path and a backslash-doubled codec path once; GetThumbnailForVideo then
 * builds the command line, waits up to ten seconds, and reads the output file into memory. Null is
 * returned on timeout, non-zero exit code, missing output or read failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Torrora.Application.Logging;
using Torrora.Application.Utilities;
using Torrora.Common.Filesystem;
using Constants = Torrora.Application.Utilities.Constants;

namespace Torrora.Media.Videos
{
    public static class DirectShowThumbnailHelper
    {
        private static readonly string ThumbnailExePath;
        private static readonly string EscapedCodecPath;
        /// <summary>
        /// Compared in upper case; a match sends 1 as the first command-line argument, otherwise 0.
        /// </summary>
        private static readonly HashSet<string> MainConceptExtensions = new HashSet<string> { "3GP", "MOV", "MP4", "M4V", "3G2" };

        static DirectShowThumbnailHelper()
        {
            var assemblypath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            ThumbnailExePath = Path.Combine(assemblypath, "GallaViaLink.Thumbnail.exe");
            // Backslashes are doubled before the path is quoted on the command line, so a\b
            // becomes a\\b.
            EscapedCodecPath = RegistryManagerMediaSync.GetCodecsPath().Replace("\\", "\\\\");
        }

        public static Stream GetThumbnailForVideo(IMediaItem video)
        {
            // The file name comes from video.Id.ToString() with a bmp extension.
            var outputFilePath = Constants.MediaSyncConstantFolders.DesktopThumbnailCache.ChildFileWithExtension(video.Id.ToString(), "bmp");
            bool success = false;

            // The item must resolve to an IFilePath, since GetCommandlineArguments reads its
            // extension and native path.
            var filePath = video.FullPathOrNull() as IFilePath;
            var process = new Process
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    FileName = ThumbnailExePath,
                    Arguments = GetCommandlineArguments(filePath, outputFilePath),
                    CreateNoWindow = true,
                }
            };
            
            process.Start();
            // Waits up to 10000 ms; only a zero exit code within that time counts as success.
            if (process.WaitForExit(10000))
            {
                if (process.ExitCode == 0)
                {
                    success = true;
                }
            }
            else
            {
                // timeout
                try
                {
                    // Kill throws if the process has already exited by now; the error is only
                    // logged.
                    process.Kill();
                }
                catch (Exception exception)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(exception, Constants.LogConstants.LOG_ID_VIDEO_INFO);
                }
            }

            // A zero exit code is not enough; the output file must also exist.
            if (success && outputFilePath.Exists)
            {
                try
                {
                    // The bytes are read fully into memory, so the returned stream does not hold
                    // the file open.
                    return new MemoryStream(File.ReadAllBytes(outputFilePath.OriginalPath));
                }
                catch (Exception exception)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(exception, Constants.LogConstants.LOG_ID_FILE_TRANSCODE_ERROR);
                }
            }
            
            // Reached only when no stream was returned; a successful read returns above and leaves
            // the bmp file in place.
            outputFilePath.TryDelete();
            return null;
        }

        private static string GetCommandlineArguments(IFilePath video, IFilePath outputFilePath)
        {
            // The arguments are 1 or 0 from the extension check, then the quoted codec path, video
            // path and output path; for example clip.mp4 puts 1 first.
            return string.Format("{0} \"{1}\" \"{2}\" \"{3}\"", Convert.ToInt16(IsMainConceptExtension(video)), EscapedCodecPath, video.NativePath, outputFilePath.NativePath);
        }

        private static bool IsMainConceptExtension(IFilePath video)
        {
            // The set holds bare names such as MP4, so a match needs FileExtension without a
            // leading dot; upper-casing makes the check case-insensitive.
            return MainConceptExtensions.Contains(video.FileExtension.ToUpperInvariant());
        }
    }
}
