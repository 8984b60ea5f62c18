// Stand-in for the native DirectShow transcoder engine that Torrora.Transcoder.exe hosts behind its WCF service
// and its thumbnail command line. It offers the engine's calls (the Torrora.Media.Videos.Interface IVideoTranscoder contract) and does the work
// with the ffmpeg and ffprobe programs: probing a video (a video or audio stream that ffprobe does not find fails to
// render), taking a frame, transcoding to MP4 with progress. (No NuGet wrapper is used: the served ones bring assembly
// versions that clash with those beside CalneVio.exe.)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Torrora.Media.Videos.Interface;

namespace Torrora.Media.Videos.Transcoder
{
    public class DirectShowTranscoder : IVideoTranscoder, IDisposable
    {
        // DirectShow subtypes of the AC-3 family, which the program checks for (VideoUtilities.IsAudioAC3).
        private static readonly Guid MediaSubTypeDolbyAC3 = new Guid("E06D802C-DB46-11CF-B4D1-00805F6CBBEA");
        private static readonly Guid MediaSubTypeDolbyDDPlus = new Guid("A7FB87AF-2D02-42FB-A4D4-05CD93843BDD");

        private long _durationInMilliseconds;
        private long _positionInMilliseconds;
        private Process _transcoding;
        private bool _disposed;

        public void Initialize()
        {
            _durationInMilliseconds = 0;
            _positionInMilliseconds = 0;
        }

        public VideoProperties GetVideoProperties(string filePath)
        {
            Dictionary<string, string> probe = Probe(filePath);
            string video = FindStream(probe, "video");
            string audio = FindStream(probe, "audio");
            var properties = new VideoProperties
            {
                DurationInSeconds = (long)Number(probe, "format.duration"),
                NumberOfStreams = (uint)Number(probe, "format.nb_streams"),
                VideoRenderingFailed = video == null,
                AudioRenderingFailed = audio == null,
            };
            if (video != null)
            {
                properties.Width = (uint)Number(probe, video + "width");
                properties.Height = (uint)Number(probe, video + "height");
                properties.FrameRate = Number(probe, video + "avg_frame_rate");
                properties.VideoBitRate = (uint)Number(probe, video + "bit_rate");
                string tag = Text(probe, video + "codec_tag_string");
                properties.FourCc = tag.StartsWith("[") ? string.Empty : tag.ToUpperInvariant();
                properties.IsWMV3MainProfile = Text(probe, video + "codec_name") == "wmv3" && Text(probe, video + "profile") == "Main";
            }
            if (audio != null)
            {
                properties.AudioChannelCount = (uint)Number(probe, audio + "channels");
                properties.AudioSampleRate = (uint)Number(probe, audio + "sample_rate");
                properties.AudioBitRate = (uint)Number(probe, audio + "bit_rate");
                string codec = Text(probe, audio + "codec_name");
                properties.AudioSubType = codec == "ac3" ? MediaSubTypeDolbyAC3 : codec == "eac3" ? MediaSubTypeDolbyDDPlus : Guid.Empty;
            }
            return properties;
        }

        public VideoProperties GetVideoPropertiesAndThumbnail(string filePath, int thumbnailHeight, int thumbnailOffsetInSeconds)
        {
            VideoProperties properties = GetVideoProperties(filePath);
            if (!properties.VideoRenderingFailed && properties.Height > 0)
            {
                int width = (int)(properties.Width * thumbnailHeight / properties.Height);
                properties.Thumbnail = TakeFrame(filePath, width, thumbnailHeight, thumbnailOffsetInSeconds, properties.DurationInSeconds);
            }
            return properties;
        }

        /// <summary>
        /// A frame of width x height, or of desiredHeight (width in proportion) when one is asked for.
        /// </summary>
        public Bitmap GetThumbnail(string filePath, int width, int height, int desiredHeight, int offsetInSeconds)
        {
            long duration = (long)Number(Probe(filePath), "format.duration");
            return desiredHeight > 0 && height > 0
                ? TakeFrame(filePath, width * desiredHeight / height, desiredHeight, offsetInSeconds, duration)
                : TakeFrame(filePath, width, height, offsetInSeconds, duration);
        }

        /// <summary>
        /// Writes profile.OutputFile as MP4 (H.264 or MPEG-4 video, AAC audio) with the profile's size, bitrates,
        /// frame rate, sample rate and channels; the steps a profile excludes keep the source's values.
        /// </summary>
        public void Transcode(TranscodeProfile profile)
        {
            _durationInMilliseconds = (long)(Number(Probe(profile.InputFile), "format.duration") * 1000);
            _positionInMilliseconds = 0;
            var arguments = new List<string> { "-nostdin -v error -y -i", Quote(profile.InputFile) };
            VideoEncoderSettings video = profile.VideoEncoderSettings;
            if (video != null)
            {
                arguments.Add(video.VideoEncoder == VideoEncoder.H264 ? "-c:v libx264" : "-c:v mpeg4");
                ImageScalerSettings scaler = video.ImageScalerSettings;
                if (scaler != null && !scaler.ExcludeImageScaler && scaler.TargetWidth > 0 && scaler.TargetHeight > 0)
                    arguments.Add(Format("-vf scale={0}:{1}:force_original_aspect_ratio=decrease:force_divisible_by=2", scaler.TargetWidth, scaler.TargetHeight));
                VideoBitrateConverterSettings bitrate = video.VideoBitrateConverterSettings;
                if (bitrate != null && !bitrate.ExcludeVideoBitrateConverter && bitrate.TargetVideoBitrate > 0)
                    arguments.Add(Format("-b:v {0}", bitrate.TargetVideoBitrate));
                FrameRateConverterSettings frameRate = video.FrameRateConverterSettings;
                if (frameRate != null && !frameRate.ExcludeFrameRateConverter && frameRate.TargetFrameRate > 0)
                    arguments.Add(Format("-r {0}", frameRate.TargetFrameRate));
            }
            arguments.Add("-c:a aac");
            AudioEncoderSettings audio = profile.AudioEncoderSettings;
            if (audio != null)
            {
                if (audio.AudioBitrateSettings != null && audio.AudioBitrateSettings.TargetAudioBitrate > 0)
                    arguments.Add(Format("-b:a {0}", audio.AudioBitrateSettings.TargetAudioBitrate));
                if (audio.AudioSampleSettings != null && audio.AudioSampleSettings.TargetResampleRate > 0)
                    arguments.Add(Format("-ar {0}", audio.AudioSampleSettings.TargetResampleRate));
                if (audio.AudioConverterSettings != null && !audio.AudioConverterSettings.ExcludeAudioConverter && audio.AudioConverterSettings.TargetAudioChannels > 0)
                    arguments.Add(Format("-ac {0}", audio.AudioConverterSettings.TargetAudioChannels));
            }
            arguments.Add("-f mp4 -progress pipe:1 -nostats");
            arguments.Add(Quote(profile.OutputFile));

            using (Process process = Start("ffmpeg", string.Join(" ", arguments)))
            {
                _transcoding = process;
                var errors = process.StandardError.ReadToEndAsync();
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    // out_time_us (and the older out_time_ms, also in microseconds) is the time written so far.
                    long microseconds;
                    if (line.StartsWith("out_time_") && long.TryParse(line.Substring(line.IndexOf('=') + 1), out microseconds))
                        _positionInMilliseconds = microseconds / 1000;
                }
                process.WaitForExit();
                _transcoding = null;
                if (process.ExitCode != 0)
                    throw new TranscodeException("ffmpeg failed: " + errors.Result);
            }
            _positionInMilliseconds = _durationInMilliseconds;
        }

        public void Stop()
        {
            Process process = _transcoding;
            try
            {
                if (process != null && !process.HasExited)
                    process.Kill();
            }
            catch (InvalidOperationException)
            {
                // It ended meanwhile.
            }
        }

        public long GetDuration()
        {
            return _durationInMilliseconds;
        }

        public long GetCurrentPosition()
        {
            return _positionInMilliseconds;
        }

        public bool IsAvailable()
        {
            return !_disposed;
        }

        public void Dispose()
        {
            Stop();
            _disposed = true;
        }

        /// <summary>
        /// An offset at or past the end takes the frame a third of the way in.
        /// </summary>
        private static Bitmap TakeFrame(string filePath, int width, int height, int offsetInSeconds, long durationInSeconds)
        {
            double offset = offsetInSeconds < durationInSeconds ? offsetInSeconds : durationInSeconds / 3.0;
            string framePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            try
            {
                Run("ffmpeg", Format("-nostdin -v error -y -ss {0} -i ", offset) + Quote(filePath) + Format(" -frames:v 1 -vf scale={0}:{1} ", width, height) + Quote(framePath));
                using (var frame = new Bitmap(framePath))
                {
                    return new Bitmap(frame);
                }
            }
            finally
            {
                File.Delete(framePath);
            }
        }

        /// <summary>
        /// ffprobe's flat output: keys such as "format.duration" and "streams.stream.0.width".
        /// </summary>
        private static Dictionary<string, string> Probe(string filePath)
        {
            string output = Run("ffprobe", "-v error -print_format flat -show_format -show_streams " + Quote(filePath));
            return output.Split('\n')
                .Select(line => line.Trim())
                .Where(line => line.Contains("="))
                .Select(line => line.Split(new[] { '=' }, 2))
                .GroupBy(pair => pair[0])
                .ToDictionary(group => group.Key, group => group.First()[1].Trim('"'));
        }

        /// <summary>The key prefix of the first stream of the type, or null.</summary>
        private static string FindStream(Dictionary<string, string> probe, string codecType)
        {
            for (int index = 0; probe.ContainsKey("streams.stream." + index + ".index"); index++)
            {
                string prefix = "streams.stream." + index + ".";
                if (Text(probe, prefix + "codec_type") == codecType)
                    return prefix;
            }
            return null;
        }

        private static string Text(Dictionary<string, string> probe, string key)
        {
            string value;
            return probe.TryGetValue(key, out value) ? value : string.Empty;
        }

        /// <summary>A number or a fraction such as "30000/1001"; 0 for "N/A" or a missing key.</summary>
        private static double Number(Dictionary<string, string> probe, string key)
        {
            string[] parts = Text(probe, key).Split('/');
            double value, divisor = 1;
            if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                || (parts.Length > 1 && (!double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out divisor) || divisor == 0)))
                return 0;
            return value / divisor;
        }

        private static string Run(string program, string arguments)
        {
            using (Process process = Start(program, arguments))
            {
                var errors = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new TranscodeException(program + " failed: " + errors.Result);
                return output;
            }
        }

        /// <summary>The program beside this engine when it is there, else the one on the PATH.</summary>
        private static Process Start(string program, string arguments)
        {
            string beside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program + ".exe");
            var startInfo = new ProcessStartInfo(File.Exists(beside) ? beside : program, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            return Process.Start(startInfo);
        }

        private static string Quote(string path)
        {
            return "\"" + path + "\"";
        }

        private static string Format(string format, params object[] values)
        {
            return string.Format(CultureInfo.InvariantCulture, format, values);
        }
    }
}
