/*
 * Exercises DiskMap, a keyed store kept in one file. Rows are written, the map is disposed, and
 * the same file is reopened with a new instance to check that rows, size, version, version changes
 * and a clear all persist. Each row is keyed by two SerializableLongs, the second always 0 here,
 * and holds a SerializableString. A second file takes two rounds of 20000 puts of varying lengths
 * and removes of every third key, which stresses its free-space tracking. Opening a plain text
 * file must throw and leave the file untouched.
 */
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
            // Each using block ends in disposal before the same file is opened again, and the
            // later asserts rely on what the previous block wrote.
            using (var map = new DiskMap(file))
            {
                map.Open();
                map.SetVersion("1.2");
                for (long i = 0; i < 20; i++)
                    map.Put(new SerializableLong(i), new SerializableLong(0), new SerializableString("row " + i));
                // Putting key 3 again replaces its row rather than adding one, which is why Size
                // is still 20 after reopening.
                map.Put(new SerializableLong(3), new SerializableLong(0), new SerializableString("row three"));
            }

            using (var map = new DiskMap(file))
            {
                map.Open();
                Assert.Equal("1.2", map.GetVersion());
                Assert.Equal(20, map.Size);
                // No key order is asserted, so the keys are sorted before they are compared with
                // 0..19.
                var keys = map.Keys(new SerializableLong(0)).Cast<SerializableLong>().Select(k => k.getValue()).OrderBy(k => k);
                Assert.Equal(Enumerable.Range(0, 20).Select(i => (long)i), keys);
                Assert.Equal("row three", ((SerializableString)map.Get(new SerializableLong(3), new SerializableLong(0), new SerializableString(""))).Value);
                Assert.Equal("row 19", ((SerializableString)map.Get(new SerializableLong(19), new SerializableLong(0), new SerializableString(""))).Value);
                // Key 20 was never written, and Get returns null for it.
                Assert.Null(map.Get(new SerializableLong(20), new SerializableLong(0), new SerializableString("")));
            }

            // A change of version alone is saved too.
            using (var map = new DiskMap(file))
            {
                map.Open();
                map.SetVersion("1.3");
            }
            using (var map = new DiskMap(file))
            {
                map.Open();
                Assert.Equal("1.3", map.GetVersion());
                // A clear is written to the file too: the next reopen finds zero rows and no keys.
                map.Clear();
            }
            using (var map = new DiskMap(file))
            {
                map.Open();
                Assert.Equal(0, map.Size);
                Assert.Empty(map.Keys(new SerializableLong(0)));
            }

            // Rows rewritten at other lengths and removed, over and over, fill the heap's tree of free
            // space past many blocks, more than it keeps in memory.
            IFilePath videos = new FilePath(Path.Combine(folder, "videos.$$"));
            using (var map = new DiskMap(videos))
            {
                map.Open();
                for (int round = 0; round < 2; round++)
                {
                    // Value length is (i*7 + round*13) % 150 'r's followed by the key. For
                    // example, key 1 holds 7 'r's in round 0 and 20 in round 1, so every row is
                    // rewritten at a new length.
                    for (long i = 0; i < 20000; i++)
                        map.Put(new SerializableLong(i), new SerializableLong(0), new SerializableString(new string('r', (int)((i * 7 + round * 13) % 150)) + i));
                    // Round 0 removes keys 0, 3, 6 and so on, but round 1 puts them back. Round 1
                    // then removes 1, 4, ..., 19999, so only the 6667 keys with i % 3 == 1 end up
                    // absent.
                    for (long i = round; i < 20000; i += 3)
                        map.Remove(new SerializableLong(i), new SerializableLong(0), new SerializableString(""));
                }
            }
            using (var map = new DiskMap(videos))
            {
                map.Open();
                Assert.Equal(20000 - 6667, map.Size);
                for (long i = 0; i < 20000; i++)
                {
                    var row = (SerializableString)map.Get(new SerializableLong(i), new SerializableLong(0), new SerializableString(""));
                    // Surviving rows hold round 1's value, of length (i*7 + 13) % 150 'r's plus
                    // the key.
                    Assert.Equal(i % 3 == 1 ? null : new string('r', (int)((i * 7 + 13) % 150)) + i, row == null ? null : row.Value);
                }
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
            // The file content is compared after the failed Open to confirm the refusal wrote
            // nothing.
            Assert.Equal("1|Song title|Artist name\n", File.ReadAllText(path));
            Directory.Delete(folder, true);
        }
    }
}
