using System;
using System.Globalization;
using System.Windows.Data;
using Torrora.Common.Filesystem;

namespace CalneVio.Common.Converters
{
   /// <summary>
   /// Reads either the EXIF date taken or a thumbnail from an IFilePath. The binding's
   /// ConverterParameter must be a boxed ExifDataReturnType, or the casts below throw.
   /// </summary>
   public class FilePathToThumbnailConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         //initialize a proper bitmap frame to read metadata from the image.
         System.Windows.Media.Imaging.BitmapFrame bitmapFrame;

         var filePath = value as IFilePath;

         // A value that is not an IFilePath yields no image or text.
         if(filePath == null)
         {
           return null;
         }
         

         System.IO.Stream stream = null;
         try
         {
         //instead of reading thumbnail, read information about the image itself
         try
         {
           
            // OnLoad reads the whole image during Create. DelayCreation defers decoding until the
            // frame or its metadata is used.
            bitmapFrame = System.Windows.Media.Imaging.BitmapFrame.Create(stream = filePath.OpenRead(), System.Windows.Media.Imaging.BitmapCreateOptions.DelayCreation, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
         }
          
         catch (NotSupportedException)
         {
            // Unsupported formats give null for both modes. Other errors leave bitmapFrame null,
            // and the thumbnail mode then falls back to a full decode.
            return null;
         }
         catch (Exception)
         {
            bitmapFrame = null;
         }

         // Every date path that does not find a non-empty date ends in the localized NotAvailable
         // text, never null.
         if (((ExifDataReturnType)parameter) == ExifDataReturnType.DateTaken)
         {
            if (bitmapFrame != null)
            {
               //read the actual metadata from bitmap
               var metadata = (System.Windows.Media.Imaging.BitmapMetadata)bitmapFrame.Metadata;

               //sometimes metadata owill be null for certain images which do not contain
               //the appropriate metadata
               if (metadata != null)
               {
                  try
                  {
                     //date taken is the actual date the picture was taken. We can use this, incase
                     //we want to sort the images according to the date taken.
                     var date = metadata.DateTaken;
                     if (!string.IsNullOrEmpty(date))
                     {
                        return date;
                     }
                  }
                  catch(ArgumentException)
                  {
                     //Invalid TimeStamp contained in metabase
                     return Resources.Language.NotAvailable;
                  }
                  catch (System.Runtime.InteropServices.COMException)
                  {
                     return Resources.Language.NotAvailable;
                   
                  }
                  catch (NotSupportedException)
                  {
                     return Resources.Language.NotAvailable;
                  }
               }
               return Resources.Language.NotAvailable;

            }

            return Resources.Language.NotAvailable;
         }
         else if (((ExifDataReturnType)parameter) == ExifDataReturnType.Thumbnail)
         {

            if (bitmapFrame != null)
            {
               try
               {

                  var thumbnail = bitmapFrame.Thumbnail;

                  //sometimes exif data might not contain thumbnail.
                  //in that case, we need to do a full scale image render, but that process is time consuming.

                  if (thumbnail == null)
                  {
                     // No embedded thumbnail, so the full image is decoded. This is much slower
                     // than reading the EXIF thumbnail.
                     thumbnail = GetBitmapSource(filePath);
                  }

                  return thumbnail;
               }
              
            
               catch (System.Runtime.InteropServices.COMException)
               {
                  return null;
               }
              
            }
            else
            {
               try
               {
                  // No usable frame was read, so a decoded image is still tried.
                  return GetBitmapSource(filePath);
               }
               catch (System.Runtime.InteropServices.COMException )
               {
                  return null;
               }
             
            }
         }
         
         return null;
         }
         finally
         {
            if (stream != null)
            {
               stream.Dispose();
            }
         }
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new Exception("The method or operation is not implemented.");
      }

      private System.Windows.Media.Imaging.BitmapSource GetBitmapSource(IFilePath filePath)
      {
         var bi = new System.Windows.Media.Imaging.BitmapImage();
         bi.BeginInit();
         bi.UriSource = new Uri(filePath.OriginalPath);
         // Setting only the width keeps the aspect ratio. For example, 3040x2280 decodes to
         // 152x114.
         bi.DecodePixelWidth = 152;
         // OnLoad reads the file fully during EndInit, so the file is not left open by the image.
         bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;

         bi.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.DelayCreation;
         bi.EndInit();
         // Frozen so the image can be used from a thread other than the one that built it.
         bi.Freeze();
         return bi;
      }
   }
}
