/*
 * Holds the literal XML names used for device characteristics data, split into three nested
 * classes: element names, attribute names, and fixed attribute values. Nothing here reads XML
 * itself. Other code must use these members so that every lookup spells each name the same way.
 */
using System;
using Torrora.Common.Utilities.Attributes;

namespace CalneVio.Services.DeviceManager.Characteristics
{
    [CoverageExclude]
    internal static class ConstantsXml
    {
        [CoverageExclude]
        internal static class AttributeNames
        {
            internal const string Count = "Count";
            internal const string LowerInclusive = "LowerInclusive";
            internal const string LowerExclusive = "LowerExclusive";
            internal const string UpperInclusive = "UpperInclusive";
            internal const string UpperExclusive = "UpperExclusive";
            internal const string Family = "Family";
            /// <summary>
            /// The member name and the value differ in case ("ID" versus "Id"). XML names are
            /// case-sensitive, so the string must match the document exactly.
            /// </summary>
            internal const string HardwareId = "HardwareID";
            internal const string FamilyId = "FamilyID";
            internal const string Name = "Name";
            internal const string Rotatable = "Rotatable";
            internal const string RotatedVideoDisplay = "RotatedVideoDisplay";
            internal const string Low = "Low";
            internal const string High = "High";

            internal const string Extensions = "Extensions";
            internal const string MaxFps = "MaxFps";
            internal const string Width = "Width";
            internal const string Height = "Height";
            internal const string FourCcCodes = "FourCcCodes";
            internal const string Channels = "Channels";
            internal const string IsTranscodeEnabled = "IsTranscodeEnabled";
            /// <summary>
            /// The value is just "IsSupported", which is shorter than the member name. A lookup
            /// matches only that literal attribute name, whichever element it is read from.
            /// </summary>
            internal const string IsPictureOptimizationSupported = "IsSupported";

            internal const string MinimumReservedSpace = "MinimumReservedSpace";
            internal const string InternalCapacity = "InternalCapacity";

            /// <summary>
            /// Unlike the constants above, Version, ImageUrl, Type and On are mutable static fields
            /// whose values are read at run time. They can't be used in switch case labels or
            /// attribute arguments, and reassigning one changes every lookup that reads it. Version
            /// is also all lowercase, unlike the other attribute names.
            /// </summary>
            public static string Version = "version";

            /// <summary>
            /// The value ends in uppercase "URL" while the member uses "Url". Only the value's
            /// spelling matters for matching.
            /// </summary>
            public static string ImageUrl = "ImageURL";

            public static string Type = "Type";

            public static string On = "On";
        }

        [CoverageExclude]
        internal static class AttributeValues
        {
            /// <summary>
            /// These are expected attribute contents rather than attribute names. Code compares
            /// them against a value that has already been read from the XML.
            /// </summary>
            internal const string VersionMatch = "VersionMatch";
            internal const string GallaViaVersion = "GallaViaVersion";
            internal const string WriteThumbnailDb = "WriteThumbnailDb";
            internal const string WriteThumbnailDbTimeOffsetInternal = "WriteThumbnailDbTimeOffsetInternal";
            internal const string WriteThumbnailDbTimeOffsetExternal = "WriteThumbnailDbTimeOffsetExternal";
        }

        internal static class ElementNames
        {
            internal const string DeviceCharacteristics = "DeviceCharacteristics";
            internal const string Devices = "Devices";
            internal const string Device = "Device";
            internal const string Name = "Name";
            internal const string MinimumDesktopVersion = "MinimumDesktopVersion";
            internal const string Image = "Image";
            internal const string Path = "Path";
            internal const string Checksum = "Checksum";
            internal const string Hardware = "Hardware";
            internal const string MassStorageVolumes = "MassStorageVolumes";
            internal const string DeviceFamilies = "DeviceFamilies";
            internal const string DeviceFamily = "DeviceFamily";
            internal const string Range = "Range";
            internal const string Override = "Override";
            internal const string DefaultValue = "DefaultValue";
            internal const string Characteristic = "Characteristic";
            internal const string Screen = "Screen";
            internal const string DriveSettings = "DriveSettings";
            internal const string InternalDrive = "InternalDrive";
            internal const string SdCard = "SdCard";
            internal const string SupportedVideoSettings = "SupportedVideoSettings";
            internal const string SoftwareCharacteristics = "SoftwareCharacteristics";
            /// <summary>
            /// The element is spelled "TranscodeTargetDimensions", without "Video", so searching
            /// the XML for the member name will not find it.
            /// </summary>
            internal const string TranscodeTargetVideoDimensions = "TranscodeTargetDimensions";
            /// <summary>
            /// Like the line above, the stored element name leaves out "Video":
            /// "MaxSupportedDimensions".
            /// </summary>
            internal const string MaxSupportedVideoDimensions = "MaxSupportedDimensions";
            internal const string SupportedFourCcCodes = "SupportedFourCcCodes";
            internal const string PreferredEncoder = "PreferredEncoder";
            internal const string DefaultTranscodeSettings = "DefaultTranscodeSettings";
            internal const string SupportedAudioSettings = "SupportedAudioSettings";
            internal const string NumberOfAudioChannels = "NumberOfAudioChannels";
            internal const string SupportedPictureSettings = "SupportedPictureSettings";
            /// <summary>
            /// The element is named just "Optimization". Its meaning as picture optimization comes
            /// only from the member name and where the element sits.
            /// </summary>
            internal const string PictureOptimization = "Optimization";
            internal const string FeatureSupport = "FeatureSupport";
            internal const string Login = "Login";
            internal const string ImageLoad = "ImageLoad";
            internal const string MediaServer = "MediaServer";
        }
    }
}
