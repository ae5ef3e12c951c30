/*
 * Tests the virtual file system. Folders are made under the root and backed by mounted sources: a
 * local directory, embedded resources of this assembly, a join of other folders, or memory. Paths
 * are resolved as absolute paths, through search paths and with . and .., and links let one folder
 * or file appear in several places. Each test builds its own VirtualFileSystem. xUnit runs the
 * constructor and Dispose once per test; they create and then recursively delete a unique temp
 * directory holding local.txt and sub/deep.xml.
 */
using System;
using System.IO;
using System.Linq;
using Valvavel.Core.Common.VirtualFileSystem;
using Xunit;
using Vfs = Valvavel.Core.Common.VirtualFileSystem.VirtualFileSystem;

namespace Core.Tests
{
    public class VirtualFileSystemTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance keeps tests that run at the same time out of each
        /// other's directory.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "core-tests-vfs-" + Guid.NewGuid().ToString("N"));

        public VirtualFileSystemTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "sub"));
            File.WriteAllText(Path.Combine(_dir, "local.txt"), "local text");
            File.WriteAllText(Path.Combine(_dir, "sub", "deep.xml"), "<deep/>");
        }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// Opens the file read-only and reads it to the end; disposing the reader also closes the
        /// stream.
        /// </summary>
        private static string Read(IVirtualFile file)
        {
            using (var reader = new StreamReader(file.Open(FileMode.Open, FileAccess.Read))) return reader.ReadToEnd();
        }

        [Fact]
        public void MountedLocalAndAssemblyFoldersServeTheirFiles()
        {
            var vfs = new Vfs();
            vfs.RootFolder.CreateFolder("disk").MountFolder(new LocalFileSystemFolder(_dir));
            // Resources whose names start with "Core.Tests.Embedded" appear under /res: hello.txt
            // at the top and guide.txt inside Docs.
            vfs.RootFolder.CreateFolder("res").MountFolder(new AssemblyFolder(typeof(VirtualFileSystemTests).Assembly, "Core.Tests.Embedded"));

            Assert.Equal("local text", Read(vfs.GetFile("/disk/local.txt")));
            Assert.Equal("<deep/>", Read(vfs.GetFile("/disk/sub/deep.xml")));
            // Trim removes any line break at the end of the embedded text.
            Assert.Equal("embedded hello", Read(vfs.GetFile("/res/hello.txt")).Trim());
            Assert.Equal("guide text", Read(vfs.GetFile("/res/Docs/guide.txt")).Trim());
            Assert.False(vfs.ExistsFile("/disk/missing.txt"));
            // For a missing path, ExistsFile answers false while GetFile throws
            // VirtualFileSystemException.
            Assert.Throws<VirtualFileSystemException>(() => vfs.GetFile("/disk/missing.txt"));

            // Once /disk/sub is a search path, a bare file name with no folder part is found
            // there.
            vfs.AddSearchPath(vfs.GetFolder("/disk/sub"));
            Assert.Equal("<deep/>", Read(vfs.GetFile("deep.xml")));
        }

        [Fact]
        public void EntriesCreatedInAMountedFolderOutliveTheCache()
        {
            var vfs = new Vfs();
            var disk = vfs.RootFolder.CreateFolder("disk");
            disk.MountFolder(new LocalFileSystemFolder(_dir));
            disk.CreateFile("new.txt");
            disk.CreateFolder("new");
            // The negative CacheDuration is set after the new entries are made; those entries and
            // the ones on disk must still be found.
            vfs.CacheDuration = -1;

            Assert.True(disk.ExistsFile("new.txt"));
            Assert.True(disk.ExistsFolder("new"));
            Assert.True(disk.ExistsFile("local.txt"));
            Assert.True(disk.ExistsFolder("sub"));
        }

        [Fact]
        public void JoinedFolderShowsTheFilesOfAllItsFoldersAndSearchFileFindsThem()
        {
            var vfs = new Vfs();
            var a = vfs.RootFolder.CreateFolder("a");
            a.MountFolder(new LocalFileSystemFolder(_dir));
            var b = vfs.RootFolder.CreateFolder("b");
            b.MountFolder(new AssemblyFolder(typeof(VirtualFileSystemTests).Assembly, "Core.Tests.Embedded"));
            // The joined folder merges a and b, so /all serves local.txt from the disk and
            // hello.txt from the resources.
            vfs.RootFolder.CreateFolder("all").MountFolder(new JoinedFolder(new[] { a, b }));

            Assert.Equal("local text", Read(vfs.GetFile("/all/local.txt")));
            Assert.Equal("embedded hello", Read(vfs.GetFile("/all/hello.txt")).Trim());
            // This is a recursive wildcard search over both sources; deep.xml in the local sub
            // folder is expected to be the only match.
            var found = vfs.GetFolder("/all").SearchFile("*.xml", true).Select(f => f.Name).ToList();
            Assert.Equal(new[] { "deep.xml" }, found);
        }

        [Fact]
        public void AssemblyFolderMakesFoldersOnlyOfNamesWithAFolderPart()
        {
            var vfs = new Vfs();
            vfs.RootFolder.CreateFolder("res").MountFolder(new AssemblyFolder(typeof(VirtualFileSystemTests).Assembly, "Core.Tests.Embedded"));

            // Only resource names with a segment before the file name, here Docs, make folders;
            // hello.txt must not give a folder named hello.
            Assert.Equal(new[] { "Docs" }, vfs.GetFolder("/res").Folders.Select(f => f.Name).ToArray());
            Assert.False(vfs.RootFolder.ExistsFolder("res/hello"));
        }

        [Fact]
        public void FilesOfTheRootFolderAreFoundByAbsolutePath()
        {
            var vfs = new Vfs();
            var file = vfs.RootFolder.CreateFile("note.txt");

            Assert.True(vfs.ExistsFile("/note.txt"));
            Assert.Same(file, vfs.GetFile("/note.txt"));
            // The .. step cancels the segment before it, so "/a/.." becomes "/".
            Assert.Equal("/", Vfs.CanonicalizePath("/a/.."));
        }

        [Fact]
        public void DotPathsNameTheFolderItselfAndItsParent()
        {
            var vfs = new Vfs();
            // The test expects CreateFolder("a/b") to return a, the parent of b, since "/a/b/.."
            // must be the same object.
            var a = vfs.RootFolder.CreateFolder("a/b");

            Assert.Same(a.GetFolder("b"), vfs.GetFolder("/a/b/."));
            Assert.Same(a, vfs.GetFolder("/a/b/.."));
        }

        [Fact]
        public void RemovingOneLinkKeepsTheFolderAndItsOtherLinks()
        {
            var vfs = new Vfs();
            var shared = vfs.RootFolder.CreateFolder("shared");
            var x = vfs.RootFolder.CreateFolder("x");
            var y = vfs.RootFolder.CreateFolder("y");
            var note = vfs.RootFolder.CreateFile("note.txt");
            // shared and note.txt are each linked into both x and y; removing them from x must
            // remove only x's links.
            x.CreateLink(shared);
            y.CreateLink(shared);
            x.CreateLink(note);
            y.CreateLink(note);

            x.RemoveFolder("shared");
            x.RemoveFile("note.txt");

            Assert.False(x.ExistsFolder("shared"));
            Assert.True(y.ExistsFolder("shared"));
            Assert.True(vfs.RootFolder.ExistsFolder("shared"));
            Assert.True(y.ExistsFile("note.txt"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MemoryFileIsReadFromTheStartAfterItsWriterIsDone(bool closeWriter)
        {
            var file = new Vfs().RootFolder.CreateFile("note.txt");
            // The file is not mounted. The writer is flushed, and in one case disposed, before a
            // second Open has to read the text from the start.
            var writer = new StreamWriter(file.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite));
            writer.Write("in memory");
            writer.Flush();
            if (closeWriter) writer.Dispose();

            // The second Open must start at position zero in both cases.
            Assert.Equal("in memory", new StreamReader(file.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite)).ReadToEnd());
        }

        [Fact]
        public void MemoryFileKeepsWhatIsWrittenAndRejectsOtherModes()
        {
            var vfs = new Vfs();
            var file = vfs.RootFolder.CreateFile("note.txt");
            // Here a MemoryFile is mounted. The shared stream is rewound by hand before the file
            // is read through a fresh lookup.
            file.MountFile(new MemoryFile());
            var stream = file.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite);
            var writer = new StreamWriter(stream);
            writer.Write("in memory");
            writer.Flush();
            stream.Position = 0;
            Assert.Equal("in memory", new StreamReader(vfs.GetFile("note.txt").Open(FileMode.OpenOrCreate, FileAccess.ReadWrite)).ReadToEnd());
            // FileMode.Open is refused on this file, and creating a second note.txt in the same
            // folder is refused as well.
            Assert.Throws<VirtualFileSystemException>(() => file.Open(FileMode.Open, FileAccess.Read));
            Assert.Throws<VirtualFileSystemException>(() => vfs.RootFolder.CreateFile("note.txt"));
        }
    }
}
