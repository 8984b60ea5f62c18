/*
 * Makes one thumbnail image from a video when the process is started with arguments.
 * ProcessCommandLine checks the argument count, ParseCommandLine copies the positional strings
 * into a CommandLineArguments, and CreateThumbnail asks DirectShowTranscoder for the frame and
 * writes it to the output path. Only the thumbnail command leads to any work; any other command
 * text is parsed and then ignored.
 */
using Torrora.Media.Videos.Transcoder;

namespace Torrora.Media.Transcoder
{
    internal static class CommandLineTranscoder
    {
        private const string ThumbnailCommand = "thumbnail";
        private const string TranscodeCommand = "transcode";

        public static void ProcessCommandLine(string[] commandLineArgs)
        {
            // The array includes the executable name, so six means exactly five arguments
            // (command, input, output, width, height); any other count returns without doing
            // anything.
            if (commandLineArgs.Length != 6) return;       
         
            var commandLine = ParseCommandLine(commandLineArgs);
            if (commandLine.Command == ThumbnailCommand)
            {
                CreateThumbnail(commandLine);
            }
        }

        private static CommandLineArguments ParseCommandLine(string[] commandLineArgs)
        {
            var commandLine = new CommandLineArguments();

            //0 is always the name of the exe, the actual arguments start at 1
            commandLine.InputFile = commandLineArgs[2];
            commandLine.OutputFile = commandLineArgs[3];
            // Convert.ToInt32 throws on text that is not a whole number, so a bad width or height
            // ends the call before any file is touched; for example "thumbnail in.avi out.jpg 160
            // 120" gives width 160 and height 120.
            commandLine.TargetWidth = System.Convert.ToInt32(commandLineArgs[4]);
            commandLine.TargetHeight = System.Convert.ToInt32(commandLineArgs[5]);
            commandLine.Command = commandLineArgs[1];

            return commandLine;       
        }
  
        private static void CreateThumbnail(CommandLineArguments commandLineArgs)
        {
            System.Drawing.Bitmap thumbnail = null;
            
            try
            {
                // The transcoder is disposed before the bitmap is saved; only the Bitmap taken
                // from its result is used after this block.
                using (var transcoder = new DirectShowTranscoder())
                {
                    // The thumbnail is TargetHeight high, its width in proportion, and is asked for
                    // 120 seconds in; TargetWidth is parsed but not used.
                    var videoProperties = transcoder.GetVideoPropertiesAndThumbnail(commandLineArgs.InputFile, commandLineArgs.TargetHeight, 120);
                    thumbnail = videoProperties.Thumbnail;
                }
                         
                // A null thumbnail leaves OutputFile unwritten and the call ends quietly.
                if (thumbnail != null)
                {
                    thumbnail.Save(commandLineArgs.OutputFile);
                }
            }
            finally
            {
                // Runs even when Save throws, so the bitmap is released on every path that
                // obtained one.
                if (thumbnail != null)
                {
                    thumbnail.Dispose();
                }
            }
        }

        /// <summary>
        /// Holds the parsed positional arguments; it is private to this class and filled only by
        /// ParseCommandLine.
        /// </summary>
        private class CommandLineArguments
        {
            public string Command {get; set;}
            public string InputFile {get; set;}
            public string OutputFile {get; set;}
            public int TargetWidth {get; set;}
            public int TargetHeight {get; set;}
        }
    }
}
