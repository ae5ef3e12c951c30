/*
 * Exercises the atom tree from AtomKernel. Assigning by path builds nested atoms and raises added,
 * changed and removed events. IAtomFormatter writes a tree to a stream and reads it back with its
 * value types. The file storage provider reads an INI file and writes each change back, so a
 * second provider sees it. Each test asks the kernel for its own services and works on memory
 * streams or on a temporary file that it deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Valvavel.Core.Atoms;
using Xunit;

namespace Core.Tests
{
    public class AtomTests
    {
        [Fact]
        public void AtomsAreWrittenToXmlAndReadBackWithTheirTypes()
        {
            // The handlers are attached before any write, so the first write of a path counts as
            // an add and a second write of the same path counts as a value change.
            IAtom root = AtomKernel.Instance.GetService<IAtom>();
            var reasons = new List<ChangeReason>();
            var added = new List<string>();
            root.AtomChanged += (s, e) => reasons.Add(e.ChangeReason);
            root.AtomAdded += (s, e) => added.Add(e.Atom.Key);

            // This creates the atom Settings and its leaf; the test expects the added event to
            // carry only the leaf key "Name", not the full path.
            root["Settings/Name"] = "demo";
            root["Settings/Port"] = 8080;
            // The second write to Port (8080, then 8081) must give AtomValueChanged, and only the
            // last value is expected after the read-back.
            root["Settings/Port"] = 8081;
            Assert.Contains("Name", added);
            Assert.Contains(ChangeReason.AtomValueChanged, reasons);

            var formatter = AtomKernel.Instance.GetService<IAtomFormatter>();
            var stream = new MemoryStream();
            formatter.Serialize(stream, root);
            // The bytes are copied into a new stream so that reading starts at position zero.
            IAtom read = formatter.Deserialize(new MemoryStream(stream.ToArray()));

            Assert.Equal("demo", (string)read["Settings/Name"]);
            Assert.Equal(8081, (int)read["Settings/Port"]);
            // ValueType must come back as int, so the written form has to keep the type and not
            // just the text.
            Assert.Equal(typeof(int), read["Settings/Port"].ValueType);
        }

        [Fact]
        public void AnUnnamedRootWithSeveralChildrenIsWrittenAndReadBack()
        {
            IAtom root = AtomKernel.Instance.GetService<IAtom>();
            // These are two top-level children under a root with no name of its own, and both must
            // survive the round trip.
            root["Server/Port"] = 80;
            root["Client/Name"] = "first";

            var formatter = AtomKernel.Instance.GetService<IAtomFormatter>();
            var stream = new MemoryStream();
            formatter.Serialize(stream, root);
            IAtom read = formatter.Deserialize(new MemoryStream(stream.ToArray()));

            Assert.Equal(80, (int)read["Server/Port"]);
            Assert.Equal("first", (string)read["Client/Name"]);
        }

        [Fact]
        public void ChildrenOfAnAtomThatGetsAValueLaterStayInTheTree()
        {
            IAtom root = AtomKernel.Instance.GetService<IAtom>();
            root["Server/Port"] = 80;
            // Server gets a value after it already has the child Port; the later asserts expect
            // the child to still be there.
            root["Server"] = "main";
            var removed = new List<string>();
            root.AtomRemoved += (s, e) => removed.Add(e.Atom.Key);

            // Remove returns true for an existing path, and the removed event reports only the
            // leaf key.
            Assert.True(root.Remove("Server/Port"));
            Assert.False(root.ContainsKey("Server/Port"));
            Assert.Equal(new[] { "Port" }, removed);
            Assert.Equal("main", (string)root["Server"]);
        }

        [Fact]
        public void IniFileAtomsAreReadAndEveryChangeIsWrittenBack()
        {
            string file = Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N") + ".ini");
            // Each section header becomes the first path segment. The spaces around = in "Host =
            // localhost" must not reach the value, which is read as exactly "localhost".
            File.WriteAllText(file, "[Server]\r\nHost = localhost\r\nPort=80\r\n\r\n[Client]\r\nName=first\r\n");
            try
            {
                // The first provider is disposed before the second one opens the same file.
                using (var provider = AtomKernel.Instance.GetService<IFileAtomStorageProvider>())
                {
                    provider.Open(file);
                    Assert.Equal("localhost", (string)provider.Atom["Server/Host"]);
                    Assert.Equal("first", (string)provider.Atom["Client/Name"]);

                    // One key is changed, one key is added to an existing section and one key is
                    // removed; the second provider checks all three in the file.
                    provider.Atom["Server/Host"] = "example.org";
                    provider.Atom["Client/Timeout"] = "30";
                    Assert.True(provider.Atom.Remove("Server/Port"));
                }

                using (var provider = AtomKernel.Instance.GetService<IFileAtomStorageProvider>())
                {
                    provider.Open(file);
                    Assert.Equal("example.org", (string)provider.Atom["Server/Host"]);
                    Assert.Equal("30", (string)provider.Atom["Client/Timeout"]);
                    Assert.False(provider.Atom.ContainsKey("Server/Port"));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
