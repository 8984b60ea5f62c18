using System.IO;
using System.Linq;
using CalneVio.Tests.Services;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Diskmap;
using Torrora.Common.Filesystem.Diskmap.Helpers;
using Xunit;

namespace CalneVio.Tests.Filesystem
{
    public class DiskMapFileTests
    {
        [Fact]
        public void MapWrittenToAFileIsReadBackAfterReopening()
        {
            string folder = TempFolderFileSystem.CreateFolder();
            IFilePath file = new FilePath(Path.Combine(folder, "songs.$$"));
            using (var map = new DiskMap(file))
            {
                map.Open();
                map.SetVersion("1.2");
                for (long i = 0; i < 20; i++)
                    map.Put(new SerializableLong(i), new SerializableLong(0), new SerializableString("row " + i));
                map.Put(new SerializableLong(3), new SerializableLong(0), new SerializableString("row three"));
            }

            using (var map = new DiskMap(file))
            {
                map.Open();
                Assert.Equal("1.2", map.GetVersion());
                Assert.Equal(20, map.Size);
                var keys = map.Keys(new SerializableLong(0)).Cast<SerializableLong>().Select(k => k.getValue()).OrderBy(k => k);
                Assert.Equal(Enumerable.Range(0, 20).Select(i => (long)i), keys);
                Assert.Equal("row three", ((SerializableString)map.Get(new SerializableLong(3), new SerializableLong(0), new SerializableString(""))).Value);
                Assert.Equal("row 19", ((SerializableString)map.Get(new SerializableLong(19), new SerializableLong(0), new SerializableString(""))).Value);
                Assert.Null(map.Get(new SerializableLong(20), new SerializableLong(0), new SerializableString("")));
            }
            Directory.Delete(folder, true);
        }

        /// <summary>The media data adapter falls back to its delimited reader on this exception, over the same file.</summary>
        [Fact]
        public void AFileThatIsNoHeapIsRefusedAndLeftAsItWas()
        {
            string folder = TempFolderFileSystem.CreateFolder();
            string path = Path.Combine(folder, "songs.txt");
            File.WriteAllText(path, "1|Song title|Artist name\n");
            using (var map = new DiskMap(new FilePath(path)))
                Assert.Throws<InvalidHeapFileException>(() => map.Open());
            Assert.Equal("1|Song title|Artist name\n", File.ReadAllText(path));
            Directory.Delete(folder, true);
        }
    }
}
