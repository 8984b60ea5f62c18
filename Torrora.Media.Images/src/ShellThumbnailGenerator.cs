using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Shell;
using Torrora.Common.Utilities;

namespace Torrora.Media.Images
{
    /// <summary>
    /// Gets thumbnails through the shell's IExtractImage, so the result matches what Explorer would
    /// show for the file, including handler-made thumbnails.
    /// </summary>
    public class ShellThumbnailGenerator : DisposableBase
    {
        /// <summary>
        /// Generates the thumbnail.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="bitDepth">The bit depth.</param>
        /// <param name="useOriginalSize">if set to <c>true</c> [use original size].</param>
        /// <returns></returns>
        public Bitmap GenerateThumbnail(IFilePath location, int width, int height, int bitDepth, bool useOriginalSize)
        {
            // Null comes back when the desktop folder, the parent parse, the bind, the enumeration
            // or the extraction fails, or when the file isn't found.
            Bitmap retval = null;

            IShellFolder desktopFolder = SpecialFolders.GetDesktopFolder();

            if (desktopFolder != null)
            {
                // The desktop folder handle is released when this block ends; the second
                // constructor argument is kept as shown.
                using (DisposableCom desktopFolderHandle = new DisposableCom(desktopFolder, true))
                {
                    uint eaten;
                    uint attributes = 0;

                    // Convert the path specification to an identifier, relative to the parent folder.
                    string parentFolder = ((IFullPath)location.Parent).OriginalPath;

                    ComMemorySafeHandle identifier;
                    // The parent folder's PIDL is parsed relative to the desktop, which is the
                    // shell namespace root.
                    desktopFolder.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, parentFolder, out eaten, out identifier, ref attributes);
                    {
                        if (!identifier.IsInvalid)
                        {
                            // got a valid identifier for the parent folder.
                            using (identifier)
                            {
                                // Get a reference to the parent folder.
                                Guid parentFolderGuid = new Guid("000214E6-0000-0000-C000-000000000046");
                                IShellFolder parentFolder2 = null;

                                // The GUID above is IID_IShellFolder, so this bind returns the
                                // parent folder as an IShellFolder.
                                desktopFolder.BindToObject(identifier, IntPtr.Zero, ref parentFolderGuid, out parentFolder2);

                                if (parentFolder2 != null)
                                {
                                    // Get an enumerator for the subfolders and files in the parent
                                    // folder.
                                    using (DisposableCom shellFolderHandle = new DisposableCom(parentFolder2))
                                    {
                                        IEnumIDList enumIDList;

                                        // Enumerates both folders and files, because the target is
                                        // found by name match, not by type.
                                        parentFolder2.EnumObjects(IntPtr.Zero, ContainerEnumerationOptions.Folders | ContainerEnumerationOptions.Files, out enumIDList);

                                        if (enumIDList != null)
                                        {
                                            using (DisposableCom enumeratorCom = new DisposableCom(enumIDList))
                                            {
                                                bool found = false;

                                                // The loop ends either on a match or when Next
                                                // returns non-zero (end of list or failure), so
                                                // found also covers "nothing more to read".
                                                while (!found)
                                                {
                                                    // Partition the enumerated list into single entries, looking for the
                                                    // specified file.
                                                    ComMemorySafeHandle resultant;
                                                    IntPtr ireturn;
                                                    uint rcode;

                                                    // Asks for one item at a time, so each PIDL can be
                                                    // compared and freed before the next one.
                                                    rcode = enumIDList.Next(1, out resultant, out ireturn);
                                                    using (resultant)
                                                    {
                                                        if (rcode != 0)
                                                        {
                                                            found = true;
                                                        }
                                                        else
                                                        {
                                                            // found an enumerated folder entry. Is it the one we are interested in?
                                                            if (string.Compare(location.FileName, GetFileNameFromIdentifier(resultant), StringComparison.OrdinalIgnoreCase) == 0)
                                                            {
                                                                // The PIDL is used here before the using block frees
                                                                // it, so extraction must finish inside this loop
                                                                // pass.
                                                                retval = this.GenerateThumbnail(resultant, parentFolder2, width, height, bitDepth, useOriginalSize);
                                                                found = true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Generates the thumbnail.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="folder">The folder.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="bitDepth">The bit depth.</param>
        /// <param name="useOriginalSize">if set to <c>true</c> [use original size].</param>
        /// <returns></returns>
        private Bitmap GenerateThumbnail(ComMemorySafeHandle identifier, IShellFolder folder, int width, int height, int bitDepth, bool useOriginalSize)
        {
            Bitmap result = null;
            IntPtr hBitmap = IntPtr.Zero;

            IExtractImage iextractImage = null;
            try
            {
                int prgf = 0;
                // Constructs a IID for IExtractImage and get a corresponding interface from the folder object.
                Guid refiid = new Guid("BB2E617C-0920-11d1-9A0B-00C04FC2D6C1");
                // The GUID is IID_IExtractImage. The handler works on exactly one child PIDL,
                // relative to this folder.
                folder.GetUIObjectOf(IntPtr.Zero, 1, ref identifier, ref refiid, out prgf, ref iextractImage);

                if (iextractImage != null)
                {
                    using (DisposableCom iextractImageHandle = new DisposableCom(iextractImage))
                    {
                        // Use default image size, if not specified
                        ImageDimensions imageDimension = new ImageDimensions();
                        imageDimension.Width = width;
                        imageDimension.Height = height;

                        // Prepare other parameters to call extract image method
                        StringBuilder location = new StringBuilder(NativeConstants.MAX_PATH, NativeConstants.MAX_PATH);
                        int priority = 0;
                        // The flags go through the parameter named for colour depth. OriginalSize
                        // asks the handler not to scale to the requested size.
                        int requestedColourDepth = (useOriginalSize ? (int)(ExtractImageFlags.Quality | ExtractImageFlags.OriginalSize) : (int)ExtractImageFlags.Quality);
                        // GetLocation must run before Extract, because it passes the requested
                        // size, depth and flags to the handler.
                        iextractImage.GetLocation(location, location.Capacity, ref priority, ref imageDimension, bitDepth, ref requestedColourDepth);

                        // Retrieve a handle to the bitmap.
                        iextractImage.Extract(out hBitmap);

                        if (hBitmap != IntPtr.Zero)
                        {
                            // convert the handle to a Bitmap and destroy the handle.
                            result = Image.FromHbitmap(hBitmap);
                            // FromHbitmap copies the pixels, so the GDI handle can be deleted at
                            // once without leaking it.
                            NativeMethodsForShell.DeleteObject(hBitmap);

                        }
                    }
                }
            }
            catch (Exception)
            {
                // if anything goes wrong, cleanup and return null.
                if (hBitmap != IntPtr.Zero)
                {
                    NativeMethodsForShell.DeleteObject(hBitmap);
                }
            }

            return result;
        }

        private string GetFileNameFromIdentifier(ComMemorySafeHandle pidl)
        {
            StringBuilder path = new StringBuilder(NativeConstants.MAX_PATH, NativeConstants.MAX_PATH);
            // A zero return means the item has no file-system path, for example a virtual shell
            // item.
            int result = NativeMethodsForShell.SHGetPathFromIDList(pidl, path);


            if (result == 0)
            {
                return string.Empty;
            }

            return Path.GetFileName( path.ToString() );
        }

    }
}
