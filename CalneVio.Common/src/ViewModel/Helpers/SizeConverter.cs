/*
 * Formats byte counts as readable size strings and maps a measured drive capacity to the nominal
 * retail size it is sold as. A static table, filled once when the type is first used, keys each
 * retail size by its nominal byte count plus a tolerance margin. The lookup methods walk that
 * table and take the first key above the capacity. The raw and file size formatters pick a unit by
 * fixed binary thresholds and round to a unit-dependent number of decimals through the
 * byte-conversion helpers.
 */
using System;
using System.Collections.Generic;

namespace CalneVio.Common.ViewModel.Helpers
{
    public static class SizeConverter
    {
        /// <summary>
        /// Each key is nominal size plus margin and acts as an exclusive upper bound: a capacity
        /// below the key and at or above the previous key maps to that entry.
        /// </summary>
        private static readonly IDictionary<long, RetailSizeInfo> __retailSizes;

        //-----------------------------------------------------------
        // 16MB Margin for 32MegaBytes
        //-----------------------------------------------------------
        public static long Margin16MB = 16777216;

        //-----------------------------------------------------------
        // 32MB Margin for 64MegaBytes
        //-----------------------------------------------------------
        public static long Margin32MB = 33554432;

        //-----------------------------------------------------------
        // 64MB Margin for 128MegaBytes to 768MegaBytes
        //-----------------------------------------------------------
        public static long Margin64MB = 67108864;

        //-----------------------------------------------------------
        // 128MB Margin for 1GigaByte to 8GigaBytes
        //-----------------------------------------------------------
        public static long Margin128MB = 134217728;

        //-----------------------------------------------------------
        // 256MB Margin for 16GigaBytes and more
        //-----------------------------------------------------------
        public static long Margin256MB = 268435456;

        /// <summary>
        /// Equals 768 MB, the largest megabyte size in the table below; nothing in this class reads
        /// it.
        /// </summary>
        public static long MegaByteDriveMax = 805306368;

        /// <summary>
        /// The margin fields are public and writable, but they are read only here, so changing them
        /// after the type initializes leaves the table as it was.
        /// </summary>
        static SizeConverter()
        {
            if (__retailSizes == null)
            {
                // Entries are added in ascending key order, which the lookups rely on to find the
                // smallest key above a capacity. Example: 8 GB has key 8589934592 + 134217728 =
                // 8724152320, so a reported 8053063680 bytes lands on 8 GB after passing the 6 GB
                // key 6576668672.
                __retailSizes = new Dictionary<long, RetailSizeInfo>();

                //-----------------------------------------------------------
                // Save the Low Sizes for MegaBytes
                //-----------------------------------------------------------
                __retailSizes.Add(33554432 + Margin16MB, new RetailSizeInfo(String.Format(CalneVio.Common.Resources.Language.MBFormat, 32), 33554432));
                __retailSizes.Add(67108864 + Margin32MB, new RetailSizeInfo(String.Format(CalneVio.Common.Resources.Language.MBFormat, 64), 67108864));
                __retailSizes.Add(134217728 + Margin64MB, new RetailSizeInfo(String.Format(CalneVio.Common.Resources.Language.MBFormat, 128), 134217728));
                __retailSizes.Add(268435456 + Margin64MB, new RetailSizeInfo(String.Format(CalneVio.Common.Resources.Language.MBFormat, 256), 268435456));
                __retailSizes.Add(536870912 + Margin64MB, new RetailSizeInfo(String.Format(CalneVio.Common.Resources.Language.MBFormat, 512), 536870912));
                __retailSizes.Add(805306368 + Margin64MB, new RetailSizeInfo(String.Format(CalneVio.Common.Resources.Language.MBFormat, 768), 805306368));

                //-----------------------------------------------------------
                // Save the Sizes for GigaBytes
                //-----------------------------------------------------------
                __retailSizes.Add((long)1024 * 1024 * 1024 + Margin128MB, new RetailSizeInfo(String.Format(CalneVio.Common.Resources.Language.GBFormat, 1), (long)1024 * 1024 * 1024));
                __retailSizes.Add((long)2048 * 1024 * 1024 + Margin128MB, new RetailSizeInfo(String.Format(CalneVio.Common.Resources.Language.GBFormat, 2), (long)2048 * 1024 * 1024));
                __retailSizes.Add((long)4096 * 1024 * 1024 + Margin128MB, new RetailSizeInfo(String.Format(CalneVio.Common.Resources.Language.GBFormat, 4), (long)4096 * 1024 * 1024));
                __retailSizes.Add((long)6144 * 1024 * 1024 + Margin128MB, new RetailSizeInfo(String.Format(CalneVio.Common.Resources.Language.GBFormat, 6), (long)6144 * 1024 * 1024));
                __retailSizes.Add((long)8192 * 1024 * 1024 + Margin128MB, new RetailSizeInfo(String.Format(CalneVio.Common.Resources.Language.GBFormat, 8), (long)8192 * 1024 * 1024));
                __retailSizes.Add((long)16384 * 1024 * 1024 + Margin256MB, new RetailSizeInfo(String.Format(CalneVio.Common.Resources.Language.GBFormat, 16), (long)16384 * 1024 * 1024));
                __retailSizes.Add((long)32768 * 1024 * 1024 + Margin256MB, new RetailSizeInfo(String.Format(CalneVio.Common.Resources.Language.GBFormat, 32), (long)32768 * 1024 * 1024));
                __retailSizes.Add((long)65536 * 1024 * 1024 + Margin256MB, new RetailSizeInfo(String.Format(CalneVio.Common.Resources.Language.GBFormat, 64), (long)65536 * 1024 * 1024));
            }
        }

        /// <summary>
        /// The caller's format takes the rounded number as argument 0 and the unit label as
        /// argument 1. Each test is strictly greater, so exactly 1024 bytes falls to the bytes
        /// branch and prints 1024 with the byte label, while 1610612736 bytes prints 1.5 with the
        /// GB label.
        /// </summary>
        public static string GetRawSize(long size, string format)
        {
            // more than 1TB 
            if (size > ((long)1024 * 1024 * 1024 * 1024))
            {
                return String.Format(format, Math.Round(ToTeraBytes(size), 2), CalneVio.Common.Resources.Language.TB);
            }

            // more than 1GB 
            if (size > ((long)1024 * 1024 * 1024))
            {
                return String.Format(format, Math.Round(ToGigaBytes(size), 2), CalneVio.Common.Resources.Language.GB);
            }

            // more than 1MB
            if (size > (1024 * 1024))
            {
                // Megabytes keep one decimal, kilobytes none, and gigabytes and terabytes two.
                return String.Format(format, Math.Round(ToMegaBytes(size), 1), CalneVio.Common.Resources.Language.MB);
            }

            // more than 1KB
            if (size > (1024))
            {
                return String.Format(format, Math.Round(ToKiloBytes(size), 0), CalneVio.Common.Resources.Language.KB);
            }

            // Less than 1KB
            return String.Format(format, Math.Round((double)size, 2), CalneVio.Common.Resources.Language.B);
        }

        public static double ToTeraBytes(long bytes)
        {
            return (double)bytes / 1099511627776;
        }

        public static double ToGigaBytes(long bytes)
        {
            return (double)bytes / 1073741824;
        }

        public static double ToMegaBytes(long bytes)
        {
            return (double)bytes / 1048576;
        }

        public static double ToKiloBytes(long bytes)
        {
            return (double)bytes / 1024;
        }

        /// <summary>
        /// Returns the label of the first table key above capacity. A capacity at or above the 64
        /// GB key (68987912192 bytes) has no match and yields the literal error string.
        /// </summary>
        public static string GetFormattedRetailSize(long capacity)
        {
            foreach (var size in __retailSizes.Keys)
            {
                if (capacity < size)
                {
                    return __retailSizes[size].SizeString;
                }
            }

            return "error";
        }

        /// <summary>
        /// Same scan as GetFormattedRetailSize but returns the nominal byte count, and past the
        /// largest key the capacity comes back unchanged. Example: 30000000 bytes is below the 32
        /// MB key 50331648 and returns 33554432.
        /// </summary>
        public static long GetVolumeRetailSize(long capacity)
        {
            foreach (var size in __retailSizes.Keys)
            {
                if (capacity < size)
                {
                    return __retailSizes[size].SizeInBytes;
                }
            }

            return capacity;
        }

        /// <summary>
        /// Uses greater-or-equal, unlike GetRawSize, so exactly 1048576 bytes already shows as 1 MB
        /// with one decimal. Below 1024 the raw count is printed without rounding.
        /// </summary>
        public static string ToFileMBSize(ulong fileSizeInBytes)
        {
            if (fileSizeInBytes >= (1024.0 * 1024.0))
            {
                return String.Format(CalneVio.Common.Resources.Language.Megabytes, Math.Round(ToMegaBytes((long)fileSizeInBytes), 1));
            }

            if (fileSizeInBytes >= 1024)
            {
                return String.Format(CalneVio.Common.Resources.Language.Kilobytes, Math.Round(ToKiloBytes((long)fileSizeInBytes), 0));
            }

            return String.Format(CalneVio.Common.Resources.Language.Bytes, fileSizeInBytes);
        }

        public static string ToFileSize(ulong fileSizeInBytes)
        {
            // Values from 1073741824 bytes up use the Gigabytes resource with two decimals;
            // smaller ones fall through to the megabyte formatter.
            if (fileSizeInBytes >= (1024 * 1024 * 1024))
            {
                return String.Format(CalneVio.Common.Resources.Language.Gigabytes, Math.Round(ToGigaBytes((long)fileSizeInBytes), 2));
            }

            return ToFileMBSize(fileSizeInBytes);
        }

        /// <summary>
        /// Extension form of ToFileSize that differs only in using the GBFormat resource, the same
        /// one the retail table uses, for the gigabyte case.
        /// </summary>
        public static string ToFileSizeEx(this ulong fileSizeInBytes)
        {
            if (fileSizeInBytes >= (1024 * 1024 * 1024))
            {
                return String.Format(CalneVio.Common.Resources.Language.GBFormat, Math.Round(ToGigaBytes((long)fileSizeInBytes), 2));
            }

            return ToFileMBSize(fileSizeInBytes);
        }
    }

    /// <summary>
    /// Pairs a formatted retail label with the nominal byte count it stands for.
    /// </summary>
    public class RetailSizeInfo
    {
        public String SizeString { get; set; }

        public Int64 SizeInBytes { get; set; }

        public RetailSizeInfo(String sizeString, Int64 sizeInBytes)
        {
            SizeString = sizeString;
            SizeInBytes = sizeInBytes;
        }
    }
}
