using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media;
using Torrora.Media.Common;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Device.Support;
using Torrora.Media.Videos;
using Torrora.Media.Videos.Interface;

namespace Videos
{
    /// <summary>
    /// Helper methods for working with videos and devices
    /// </summary>
    public static class VideoUtilities
    {
        // Audio media subtype and decoder GUIDs
        private static readonly Guid MediaSubType_Dvm = new Guid(0x00002000, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
        /// <summary>
        /// AC3, Dolby Digital Plus and SPDIF-tagged subtypes; any of these in IsAudioAC3 marks a
        /// video as carrying AC3-family audio.
        /// </summary>
        private static readonly Guid MediaSubType_DolbyAC3 = new Guid("E06D802C-DB46-11CF-B4D1-00805F6CBBEA");
        private static readonly Guid MediaSubType_Dolby_DDPlus = new Guid("A7FB87AF-2D02-42FB-A4D4-05CD93843BDD");
        private static readonly Guid MediaSubType_Dolby_AC3_SPDIF = new Guid("00000092-0000-0010-8000-00AA00389B71");
        private static readonly Guid MediaSubType_Raw_Sport = new Guid("00000240-0000-0010-8000-00AA00389B71");
        private static readonly Guid MediaSubType_SPDIF_Tag_241h = new Guid("00000241-0000-0010-8000-00AA00389B71");
        /// <summary>
        /// When a video's audio decoder CLSID equals this value, IsValidAudioDecoder also checks
        /// the audio subtype.
        /// </summary>
        private static readonly Guid MicrosoftAudioDecoder = new Guid("{E1F1A0B8-BEEE-490d-BA7C-066C40B5E2B9}");

        /// <summary>
        /// Determines if the videos height or width is less than the devices available screen real-estate.
        /// </summary>
        /// <param name="sourceVideo">Target video</param>
        /// <param name="deviceScreenHeight">The device screen height without controls and accessories taken into account.</param>
        /// <param name="deviceScreenWidth">The device screen width without controls and accessories taken into account.</param>
        /// <returns>True if the video dimensions fit properly on the device.</returns>
        public static bool DimensionsLessThanScreen(VideoInfo sourceVideo, uint deviceScreenHeight, uint deviceScreenWidth)
        {
            // Both dimensions must fit; a video exactly the screen size passes because the
            // comparison is inclusive.
            return sourceVideo.Width <= deviceScreenWidth && (sourceVideo.Height <= deviceScreenHeight);
        }

        /// <summary>
        /// Checks to see the if the passed in file path is a valid file extension for the provided device.
        /// </summary>
        /// <param name="extension">Expected file extension without a dot prepend, eg: "mp4"</param>
        /// <param name="supportedExtensions">Provided device supported file extensions</param>
        /// <returns>True if the file extension if supported by the provided device, otherwise False</returns>
        public static bool IsDeviceSupportedExtension(string extension, IList<string> supportedExtensions)
        {
            //Special case: the "mp4" file extension is always treated as supported
            if (FilePathExtensions.NormalizeExtension(extension) == "mp4")
            {
                // Returned before the device list is read, so "mp4" passes even when
                // supportedExtensions is empty.
                return true;
            }
            
            // Both sides are normalized so casing or a leading dot on either side still compares
            // equal.
            return supportedExtensions.Any(ext => FilePathExtensions.NormalizeExtension(ext) == FilePathExtensions.NormalizeExtension(extension));
        }

        /// <summary>
        /// Checks to see if the video frame rate is a viable one or that it will cause device playback problems.
        /// </summary>
        /// <param name="fps">The current video frame rate</param>
        /// <param name="maxFps">The devices maxmimum frame rate</param>
        /// <returns>True if the video frame rate is viable</returns>
        public static bool IsDeviceOptimalFrameRate(float fps, float maxFps)
        {   
            // The 0.15 tolerance lets rates such as 30.1 pass a 30 fps limit, since measured rates
            // rarely land exactly on the nominal value.
            return fps <= maxFps + 0.15;
        }

        /// <summary>
        /// The estimated file size once a asset is transcoded where the video asset at lengthOfVideoInSeconds in length
        /// and the video and audio bitrates are combined.
        /// </summary>
        /// <param name="transcoderBitrateInBps">The combined video bitrate of the video that will be transcoded.</param>
        /// <param name="audioBitrateInBps">The bitrate of the audio within the video</param>
        /// <param name="lengthOfVideoInSeconds">The length of the video in seconds.</param>
        /// <returns>A estimated file size in bytes.</returns>
        public static long EstimateTranscodedVideoSize(uint transcoderBitrateInBps, uint audioBitrateInBps, long lengthOfVideoInSeconds)
        {
            // 1.09 is the scaling factor for multiplexor, headers and metadata within a video stream.
            return (long) ((transcoderBitrateInBps + audioBitrateInBps)*lengthOfVideoInSeconds/8*1.09);
        }

        /// <summary>
        /// Produces the bitrate for a specified video quality given its low and high settings.
        /// eg: Video Quality = 80, Low == 128000, High == 804000 -> bitrate = 657600 (in Bps)
        /// </summary>
        /// <param name="factor">A Integer value from 0-100</param>
        /// <param name="low">The lowest settings in Bps (0-value always specified)</param>
        /// <param name="high">The highest settings in Bps</param>
        public static uint CalculateVideoQualityBitrate(double factor, int low, int high)
        {
            // The exception is thrown only when all three conditions hold; a negative factor alone
            // yields a bitrate below low.
            if (factor < 0 && high <= 0 && low <= 0)
            {
                throw new ArgumentException();
            }
            
            // Example: factor 80, low 128000, high 804000 gives 128000 + floor(0.8 * 676000) =
            // 668800.
            return (uint)(low + (int)(Math.Floor((((double)factor) / 100) * (high - low))));
        }

        /// <summary>
        /// Produces if a video needs transcoding or it can not play at all on the provided device.
        /// </summary>
        /// <param name="videoId">The video identifier</param>
        /// <param name="videoFilePath">The video file path location (used to make a decision if transcoding is even necessary, eg:the extension is supported and won't need to be transcoded even if other props are wrong.</param>
        /// <param name="capability">The device capability to compare against.</param>
        /// <returns>Whether the video needs transcoding, is not supported, or could not be determined.</returns>
        public static TransformRequired DoesVideoRequireTranscoding(IMediaRef videoId, IFilePath videoFilePath, DeviceCapability capability, IVideoTranscoderServicePool transcoderServicePool)
        {
            // Any exception from probing or comparing gives UnknownState instead of a Yes or No
            // answer.
            try
            {
                var supportedVideoSettings = capability.VideoSettings;
                // Dimensions are computed before the null check, so a null VideoSettings throws
                // here and ends up as UnknownState.
                DeviceScreenDimensions deviceScreenDimensions = GetVideoScreenDimensions(capability.IsDeviceScreenRotatable, capability.VideoSettings.MaxSupportedVideoHeight, capability.VideoSettings.MaxSupportedVideoWidth);
                // The source is always FileSD, whatever the file's actual origin.
                VideoInfo videoInfo = GetVideoInfo(transcoderServicePool, videoId, videoFilePath, MediaSource.FileSD);
                if ( null == videoInfo ||  null == supportedVideoSettings)
                {
                    return TransformRequired.UnknownState;
                }

                // Unsupported takes precedence over the playback checks; those checks run only on
                // videos the probe reported as supported.
                if (!videoInfo.Supported)
                {
                    //not supported if GetVideoInfo says it's not supported
                    return TransformRequired.NotSupported;
                }

                // True means the file can be copied as is; any single failing check below forces a
                // transcode.
                return WillOriginalVideoPlayOnDevice(videoInfo, deviceScreenDimensions, supportedVideoSettings, videoFilePath, capability) ? TransformRequired.No : TransformRequired.Yes;
            }
            catch (Exception)
            {
                //resets to start the determination process over
                return TransformRequired.UnknownState;
            }
        }

        private static bool WillOriginalVideoPlayOnDevice(VideoInfo info, DeviceScreenDimensions screenDimensions, SupportedVideoSettings settings, IFilePath videoFilePath, DeviceCapability capability)
        {
            // Every condition must hold, and AC3-family audio forces a transcode even when
            // everything else fits.
            return DimensionsLessThanScreen(info, (uint)screenDimensions.Height, (uint)screenDimensions.Width) &&
                   IsDeviceOptimalFrameRate(info.FramesPerSecond, settings.MaxFps) &&
                   IsVideoBitrateLowEnoughForDevicePlayback(settings.HighBitrate, info.AverageBitrate) &&
                   IsDeviceSupportedExtension(videoFilePath.FileExtension, settings.SupportedDeviceExtensions) &&
                   IsFourCCCodeNoTranscode(info.FourCC, capability.VideoSettings.SupportedFourCcCodes) &&
                   IsValidH264Profile(info, settings.DefaultIsTrancodeEnabled) &&
                   IsAudioChannelNumberSupportedByDevice(info.NumberOfAudioChannels, (uint)capability.AudioSettings.NumberOfAudioChannels) &&
                   !info.HasAC3Audio;
        }

        /// <summary>
        /// Only the code is upper-cased, so the list entries must already be upper case; a null
        /// code throws.
        /// </summary>
        public static bool IsFourCCCodeSupported(string code, IList<string> supportedFourCCs)
        {
            return supportedFourCCs.Contains(code.ToUpper());
        }

        public static bool IsFourCCCodeNoTranscode(string code, IList<string> fourCCsNoTranscoding)
        {
            // A null or empty FourCC counts as not in the list, which forces a transcode.
            return !string.IsNullOrEmpty(code) && fourCCsNoTranscoding.Contains(code.ToUpper());
        }

        /// <summary>
        /// Equal bitrates pass; the signed device limit is compared after widening with the
        /// unsigned video bitrate.
        /// </summary>
        public static bool IsVideoBitrateLowEnoughForDevicePlayback(int deviceMaxBitrate, uint videoBitrate)
        {
            //Some devices have a subjectively higher bitrate that when used, video will look better.
            return deviceMaxBitrate >= videoBitrate;
        }
        

        /// <summary>
        /// Calculates the videos screen dimensions.
        /// </summary>
        /// <param name="isDeviceScreenRotatable">If the screen if rotateable.</param>
        /// <param name="height">The max supported video height</param>
        /// <param name="width">The max supported video width</param>
        public static DeviceScreenDimensions GetVideoScreenDimensions(bool isDeviceScreenRotatable, int height, int width)
        {
            int screenHeight;
            int screenWidth;

            // On a rotatable screen the limits are used as given; otherwise width and height are
            // swapped.
            if (isDeviceScreenRotatable)
            {
                screenWidth = width;
                screenHeight = height; 
            }
            else
            {
                screenWidth = height;
                screenHeight = width; 
            }

            // The constructor takes width first, then height.
            return new DeviceScreenDimensions(screenWidth, screenHeight);
        }

        /// <summary>
        /// Validates that the videos number of audio channels is a supported amount for the device.
        /// </summary>
        /// <param name="numberOfSourceAudioChannels">The videos number of audio channels</param>
        /// <param name="numberOfSupportedDeviceAudioChannels">The devices supported number of audio channels</param>
        /// <returns>True if the device supports the videos number of audio channels.</returns>
        public static bool IsAudioChannelNumberSupportedByDevice(uint numberOfSourceAudioChannels, uint numberOfSupportedDeviceAudioChannels)
        {
            // Fewer channels than the device supports is fine; only more than it supports fails.
            if (numberOfSourceAudioChannels > numberOfSupportedDeviceAudioChannels)
            {
                return false;
            }
            return true;
        }

        public static bool IsValidAudioDecoder(VideoProperties videoProperties)
        {
            //If the audio decoder == the MS generic decoder, we also need to make insure the subtype is not one of these three.
            if (videoProperties.AudioDecoderClsid == MicrosoftAudioDecoder)
            {
                // Only these three subtypes are rejected with the generic decoder; the SPDIF
                // subtypes are not checked here.
                if (videoProperties.AudioSubType == MediaSubType_Dvm || videoProperties.AudioSubType == MediaSubType_Dolby_DDPlus || videoProperties.AudioSubType == MediaSubType_DolbyAC3)
                {
                    return false;
                }
            }
            return true;
        }

        /*
         * Certain videos, such as m4r, pro-res or certain avi's may not contain header information about the video bitrate.
         * This method supports the fetching the benefits of that number and the estimation of the video bitrate if the video
         * bitrate is not given (== 0) and if the video length seconds and size are given.
         */
        public static uint GetVideoBitrate(uint videoBitrate, long lengthOfVideoInSeconds, long sizeOfAudioVideoInBytes, uint audioBitrate, uint numberOfAudioChannels)
        {
            // Estimation runs only when the header gave no bitrate and both length and size are
            // known; otherwise 0 is returned unchanged.
            if (videoBitrate == 0 && lengthOfVideoInSeconds != 0 && sizeOfAudioVideoInBytes != 0)
            {
                return EstimateAverageVideoBitrate(lengthOfVideoInSeconds, sizeOfAudioVideoInBytes, audioBitrate, numberOfAudioChannels);
            }

            return videoBitrate;
        }

        /*
         * Estimates/calculates the average video bitrate when other data cannot be retrived otherwise.
         */
        public static uint EstimateAverageVideoBitrate(long lengthOfVideoInSeconds, long sizeOfAudioVideoInBytes, uint audioBitrate, uint numberOfAudioChannels)
        {
            // Both must be positive; the division below uses the length.
            Validate.ParamGreaterThanZero(lengthOfVideoInSeconds, "lengthOfVideoInSeconds");
            Validate.ParamGreaterThanZero(sizeOfAudioVideoInBytes, "sizeOfAudioVideoInBytes");
            if (audioBitrate == 0)
            {
                // A missing audio bitrate is filled in from the channel count so the audio share
                // can be removed from the total.
                audioBitrate = EstimateAverageAudioBitrate(numberOfAudioChannels);
            }
            //video is defined as this: ((( (size of (audio + video) - combined bitrate) * 8 (bytes to bits) / length (seconds) = Average Video Bitrate);
            long audioBitratePerSecond = lengthOfVideoInSeconds*audioBitrate;
            long totalSizeAsBits = sizeOfAudioVideoInBytes*8;
            long totalSizeMinusBitrate = totalSizeAsBits - audioBitratePerSecond;
            // Example: 100 s, 10,000,000 bytes, 128000 bps audio: (80,000,000 - 12,800,000) / 100
            // = 672,000 bps. A negative difference is cast to uint unchecked.
            return (uint)(Math.Floor((float)totalSizeMinusBitrate / (float)lengthOfVideoInSeconds));
        }

        public static uint EstimateAverageAudioBitrate(uint numberOfAudioChannels)
        {
            if (numberOfAudioChannels == 0)
            {
                return 0;
            }
            // 1 to 3 channels give 192 kbps; 4 or more give 384 kbps.
            return (numberOfAudioChannels >= 1 && numberOfAudioChannels <= 3) ? 192000u : 384000u;
        }
        
        public static bool IsVideoSupportedOnDevice(VideoInfo info)
        {
            return info != null && info.Supported;
        }


        /// <summary>
        /// Given a video id and file path, will produce information about the video.
        /// </summary>
        /// <param name="transcoderServicePool">The transcoder service pool</param>
        /// <param name="videoId">the video id of the video</param>
        /// <param name="filePath">the file system path of the video</param>
        /// <param name="mediaSource">The source media of the video</param>
        public static VideoInfo GetVideoInfo(IVideoTranscoderServicePool transcoderServicePool, IMediaRef videoId, IFilePath filePath, MediaSource mediaSource)
        {
            bool isCachedvalue;
            return GetVideoInfo(transcoderServicePool, videoId, filePath, mediaSource, out isCachedvalue);
        }

        public static VideoInfo GetVideoInfo(IVideoTranscoderServicePool transcoderServicePool, IMediaRef videoId, IFilePath filePath, MediaSource mediaSource, out bool isCachedValue)
        {
            isCachedValue = false;
            VideoInfo videoInfo = null;

            // If videoId is not an IntegerFsdsFileItemId, id is null and goes to the cache lookup
            // as null.
            IntegerFsdsFileItemId id = videoId as IntegerFsdsFileItemId;
            if (VideoInfoLibrary.Instance.ContainsKey(id))
            {
                //Video info is available from the video info library.
                isCachedValue = true;
                videoInfo = VideoInfoLibrary.Instance.GetVideoInfo(id);
                // A cache hit also marks the entry as active in the library.
                VideoInfoLibrary.Instance.SetVideoAsActive(id);
            }
            else if(transcoderServicePool != null)
            {
                //Returns video info from the current installed video transcoder.
                videoInfo = GetVideoInfoFromTranscoder(videoId, transcoderServicePool, filePath);
            }
            // Null when the cache misses and no pool is given.
            return videoInfo;
        }

        /// <summary>The video's properties as the transcoder worker reads them (a worker of the shared pool).</summary>
        public static Torrora.Media.Videos.Interface.VideoProperties GetVideoProperties(IFilePath videoFilePath)
        {
            var transcoderService = VideoTranscoderServicePool.Instance.AcquireVideoTranscoderService();
            try
            {
                return transcoderService.GetVideoProperties(videoFilePath.NativePath);
            }
            finally
            {
                VideoTranscoderServicePool.Instance.ReleaseVideoTranscoderService(transcoderService);
            }
        }

        /*
         * This method exists to allow for the unit testing of the above method, since it can not reliably fetch the VideoInfoLibrary Shared Instance.
         */
        public static VideoInfo GetVideoInfoFromTranscoder(IMediaRef videoId, IVideoTranscoderServicePool transcoderServicePool, IFilePath filePath)
        {
            VideoInfo videoInfo;
            // The transcoder is disposed once the probe finishes, whether or not it succeeded.
            using (var videoTranscoder = new VideoTranscoder(transcoderServicePool))
            {
                videoInfo = videoTranscoder.GetVideoInfo(videoId, filePath);
                if (null != videoInfo)
                {
                    // Only non-null results are cached, so a failed probe is retried on the next
                    // call.
                    VideoInfoLibrary.Instance.AddVideoInfo(videoInfo, true);
                }
            }
            return videoInfo;
        }

        /// <summary>
        /// Given a videos length and media source, will produce a time offset to produce a optimal thumbnail image.
        /// </summary>
        /// <param name="lengthOfVideoInSeconds">the length of the video in seconds</param>
        /// <param name="mediaSource">the media source of the video (i.e. iPod, etc)</param>
        public static int GetVideoThumbnailOffsetTime(long lengthOfVideoInSeconds, MediaSource mediaSource)
        {
            // For iPod media the thumbnail is always taken at the first frame.
            if (mediaSource == MediaSource.iPod)
            {
                return 0;
            }

            //Generates a duration that is 33% into the video length or 2 minutes, whichever comes first
            if (lengthOfVideoInSeconds < 120)
            {
                // Example: a 90 s video gives an offset of (int)29.7 = 29 s; videos of 120 s or
                // longer always use 120.
                return (int)((lengthOfVideoInSeconds) * 0.33);
            }
            else
            {
                return 120;
            }
        }

        public static bool IsValidH264Profile(VideoInfo videoInfo, bool defaultIsTrancodeEnabled)
        {
            // profile ids are: 66: Baseline, 77: Main, 100: High 

            // when transcoding videos, we want to prevent transcoding back to H.264 High, so only allow Baseline to pass through
            if (!defaultIsTrancodeEnabled)
            {
                // Profile 0 means no SPS information was found and is allowed through in both
                // branches.
                return (videoInfo.H264ProfileType == 66 ||
                    videoInfo.H264ProfileType == 77 ||
                    videoInfo.H264ProfileType == 100 ||
                    videoInfo.H264ProfileType == 0 /*NO_SPS_INFO*/);
            }
            else
            {
                return (videoInfo.H264ProfileType == 66 ||
                    videoInfo.H264ProfileType == 0 /*NO_SPS_INFO*/);
            }
        }

        public static Boolean IsAudioAC3(Guid guid)
        {
            if (guid == MediaSubType_Dvm ||
                guid == MediaSubType_Dolby_AC3_SPDIF ||
                guid == MediaSubType_Dolby_DDPlus ||
                guid == MediaSubType_DolbyAC3 ||
                guid == MediaSubType_Raw_Sport ||
                guid == MediaSubType_SPDIF_Tag_241h
                )
                return true;
            else
            {
                return false;
            }
        }

        /// <summary>
        /// determines if a video is a 3GP file
        /// </summary>
        /// <returns>Boolean</returns>
        public static bool IsItem3GP(IFsdsFileItem item)
        {
            // A null FilePath or extension throws; the comparison ignores case.
            string extension = item.FilePath.FileExtension.ToLower();
            return extension.Equals("3gp") || extension.Equals("3gp2") || extension.Equals("3gpp") || extension.Equals("3g2");
        }
    }
}
