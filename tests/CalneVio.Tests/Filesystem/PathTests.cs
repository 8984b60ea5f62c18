/*
 * Checks FilePath and FolderPath parsing, combining, equality and rejection rules. Every path is
 * built under the temp folder so that it is rooted on any platform.
 */
using System;
using System.IO;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Tests.Filesystem
{
    public class PathTests
    {
        private static readonly string Root = Path.GetTempPath();

        [Fact]
        public void FilePathParsesNameAndExtensionAndFolderCombinesChildPaths()
        {
            var file = new FilePath(Path.Combine(Root, "Report.TXT"));
            Assert.Equal("Report.TXT", file.FileName);
            Assert.Equal("Report", file.FileNameWithoutExtension);
            // The extension comes back lowercased and without its dot, while FileName keeps the
            // original case.
            Assert.Equal("txt", file.FileExtension);

            var combined = new FolderPath(Root).Combine<IFilePath>("albums", "a.mp3");
            Assert.IsType<FilePath>(combined);
            Assert.Equal(Path.Combine(Root, "albums", "a.mp3"), combined.OriginalPath);
            // Equality ignores case: an uppercased copy of the path equals the combined path.
            Assert.Equal(new FilePath(combined.OriginalPath.ToUpperInvariant()), combined);
        }

        [Fact]
        public void BadPathsAreRejected()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new FilePath("relative.txt"));
            // The long path adds 1100 characters after the root, which is over the accepted
            // length.
            Assert.Throws<ArgumentOutOfRangeException>(() => new FolderPath(Root + new string('x', 1100)));

            var folder = new FolderPath(Root);
            // The type argument must be the IFilePath interface; the concrete FilePath is refused,
            // as is a rooted path in the next line.
            Assert.Throws<ArgumentException>(() => folder.Combine<FilePath>("a.txt"));
            Assert.Throws<ArgumentException>(() => folder.Combine<IFilePath>(Path.Combine(Root, "rooted.txt")));
            Assert.Throws<InvalidCharacterInPathException>(() => folder.CombineWithFileName<IFilePath>("bad\0name"));
        }
    }
}
