/*
 * Runs the video path against real clips that ffmpeg generates in a per-instance temp folder.
 * VideoTranscoder and VideoUtilities reach the worker's VideoTranscoderService through
 * InProcessPool, and the command-line entry point is called directly. InProcessPool holds one
 * service, initialises it on every acquire and does nothing on release, so every transcoder in a
 * test shares it. Dispose shuts the service down before deleting the folder along with every clip
 * and output in it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media;
using Torrora.Media.Common;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Transcoder;
using Torrora.Media.Videos.Interface;
using Videos;
using Xunit;
using IWorkerTranscoder = Torrora.Media.Videos.Interface.IVideoTranscoder;

namespace CalneVio.Tests.MediaRunner
{
    // The worker's jobs need the ffmpeg programs (the engine stand-in's work) on the PATH.
    public class VideoTests : IDisposable
    {
        // The worker's service handed out in-process: Mono's WCF has no named pipes, so the pipe and the worker
        // process (VideoTranscoderServicePool, VideoWorkerProcess) run on Windows only.
        private class InProcessPool : IVideoTranscoderServicePool
        {
            /// <summary>
            /// One service for the whole test instance, left in place by release and reset.
            /// </summary>
            private readonly VideoTranscoderService _service = new VideoTranscoderService();
            public void Initialize(IVideoTranscoderServiceFactory factory) { }
            /// <summary>
            /// Initialize runs on each acquire, so the service is set up again every time a caller
            /// asks for it.
            /// </summary>
            public IWorkerTranscoder AcquireVideoTranscoderService() { _service.Initialize(); return _service; }
            public void ReleaseVideoTranscoderService(IWorkerTranscoder instance) { }
            public void Reset() { }
            public void Dispose() { _service.Dispose(); }
        }

        /// <summary>
        /// A unique folder name keeps concurrently running test classes from sharing files.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "video-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly InProcessPool _pool = new InProcessPool();

        private string MakeVideo(string name, int frameRate, int seconds = 3)
        {
            string path = Path.Combine(_folder, name);
            // Generates a 320x240 test pattern at the given frame rate with a sine tone, encoded
            // as MPEG-4 video and AAC audio. -shortest ends the file with the shorter stream.
            var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -f lavfi -i testsrc=duration=" + seconds + ":size=320x240:rate=" + frameRate
                + " -f lavfi -i sine=duration=" + seconds + " -c:v mpeg4 -c:a aac -shortest " + path) { UseShellExecute = false });
            // Waits so the clip is complete before the caller reads it.
            ffmpeg.WaitForExit();
            return path;
        }

        public void Dispose()
        {
            _pool.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void VideoInfoComesFromTheWorker()
        {
            // Asks the worker for the size, length, frame rate, codec, channel count and a
            // thumbnail of a 3-second, 10 fps clip.
            VideoInfo info = new VideoTranscoder(_pool).GetVideoInfo(new IntegerFsdsFileItemId(7), new FilePath(MakeVideo("clip.mp4", 10)));

            Assert.True(info.Supported);
            // MP4V is the FourCC of the mpeg4 encoder used in MakeVideo, and the sine source gives
            // one audio channel.
            Assert.Equal(new object[] { 320u, 240u, 3L, 10f, "MP4V", 1u }, new object[] { info.Width, info.Height, info.LengthOfVideoInSeconds, info.FramesPerSecond, info.FourCC, info.NumberOfAudioChannels });
            // The thumbnail comes back as encoded image bytes, which are decoded here to read its
            // height.
            using (var thumbnail = Image.FromStream(new MemoryStream(info.Thumbnail)))
            {
                Assert.Equal(112, thumbnail.Height);
            }
        }

        [Fact]
        public void TranscodeWritesTheProfileAndReportsProgressToTheEnd()
        {
            // The 160x160 target acts as a bounding box: the 320x240 clip keeps its 4:3 shape and
            // comes out at 160x120.
            var profile = new TranscodeProfile
            {
                InputFile = MakeVideo("clip.mp4", 10),
                OutputFile = Path.Combine(_folder, "out.tmp"),
                VideoEncoderSettings = new VideoEncoderSettings
                {
                    VideoEncoder = VideoEncoder.H264,
                    ImageScalerSettings = new ImageScalerSettings { TargetWidth = 160, TargetHeight = 160 },
                    VideoBitrateConverterSettings = new VideoBitrateConverterSettings { TargetVideoBitrate = 200000 },
                    FrameRateConverterSettings = new FrameRateConverterSettings { TargetFrameRate = 5 },
                },
                AudioEncoderSettings = new AudioEncoderSettings
                {
                    AudioBitrateSettings = new AudioBitrateSettings { TargetAudioBitrate = 64000 },
                    AudioSampleSettings = new AudioResamplerSettings { TargetResampleRate = 44100 },
                    AudioConverterSettings = new AudioConverterSettings { TargetAudioChannels = 2 },
                },
            };
            var progress = new List<TranscodeProgressEventArgs>();
            var transcoder = new VideoTranscoder(_pool);
            transcoder.TranscodeProgressUpdated += (sender, e) => progress.Add(e);

            Assert.Equal(TranscodeResult.Success, transcoder.Transcode(profile));
            // The last progress event reaches the total, so progress is reported through to
            // completion.
            Assert.Equal(progress.Last().Total, progress.Last().Current);
            // Reads the output back through the same service to check the properties that were
            // written.
            VideoProperties output = _pool.AcquireVideoTranscoderService().GetVideoProperties(profile.OutputFile);
            Assert.Equal(new object[] { 160u, 120u, "AVC1", 5d, 2u }, new object[] { output.Width, output.Height, output.FourCc, output.FrameRate, output.AudioChannelCount });

            // A stop asked for while the transcode runs ends it as Canceled.
            profile.InputFile = MakeVideo("long.mp4", 10, 60);
            profile.OutputFile = Path.Combine(_folder, "stopped.tmp");
            // This handler is added on top of the first one, which still records progress. It asks
            // for a stop on the first event before completion.
            transcoder.TranscodeProgressUpdated += (sender, e) => { if (e.Current < e.Total) transcoder.StopTranscoding(); };
            Assert.Equal(TranscodeResult.Canceled, transcoder.Transcode(profile));
        }

        [Fact]
        public void TranscodeDecisionFollowsTheDeviceLimits()
        {
            var none = new string[0];
            // A capability with empty lists, the BB10 video and audio profiles, and 1080 by 1920
            // limits.
            var capability = new DeviceCapability(none, none, none, none, none, BB10VideoProfile.VideoSettings, BB10VideoProfile.AudioSettings,
                1080, 1920, true, false, false, new VersionInfo("10.0"));

            // The two clips differ only in frame rate, so 60 fps alone is what makes the second
            // one need transcoding.
            Assert.Equal(TransformRequired.No, VideoUtilities.DoesVideoRequireTranscoding(new IntegerFsdsFileItemId(21), new FilePath(MakeVideo("slow.mp4", 10)), capability, _pool));
            Assert.Equal(TransformRequired.Yes, VideoUtilities.DoesVideoRequireTranscoding(new IntegerFsdsFileItemId(22), new FilePath(MakeVideo("fast.mp4", 60)), capability, _pool));
        }

        [Fact]
        public void ThumbnailCommandLineSavesAFrame()
        {
            string thumbnail = Path.Combine(_folder, "thumb.png");

            // The first argument is the program name, followed by the verb, the input, the output,
            // and the requested width and height.
            CommandLineTranscoder.ProcessCommandLine(new[] { "Torrora.Transcoder.exe", "thumbnail", MakeVideo("clip.mp4", 10), thumbnail, "160", "90" });

            // The thumbnail has the asked height, its width in proportion to the 320x240 clip.
            using (var image = Image.FromFile(thumbnail))
            {
                Assert.Equal(new[] { 120, 90 }, new[] { image.Width, image.Height });
            }
        }
    }
}
