/*
 * Tests the XML back end through FileServices with a small Sample object. Saving and then opening
 * must return the same name, count and items, both plain and GZip-compressed. A mismatched
 * compression flag or an object of the wrong type must fail, and afterwards the same path must
 * still save and open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Advanced.FileProcessing.ServiceTool;
using Xunit;

namespace Advanced.FileProcessing.Tests
{
    public class Sample
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public List<string> Items { get; set; }
    }

    public class ServiceToolTests
    {
        private readonly FileServices files = new FileServices(new FileServiceServiceTool());
        /// <summary>
        /// GetTempFileName creates an empty file. Each test then saves over it.
        /// </summary>
        private readonly string path = Path.GetTempFileName();
        private readonly Sample sample = new Sample { Name = "panel", Count = 3, Items = new List<string> { "a", "b" } };

        private void AssertSavesAndOpensBack(FileCompression compression)
        {
            files.Save(path, typeof(Sample), compression, sample);
            Sample opened = (Sample)files.Open(path, typeof(Sample), compression);
            Assert.Equal("panel", opened.Name);
            Assert.Equal(3, opened.Count);
            Assert.Equal(new[] { "a", "b" }, opened.Items);
        }

        [Fact]
        public void SavesAndOpensPlainAndGZip()
        {
            AssertSavesAndOpensBack(FileCompression.None);
            // Uncompressed output is XML text that begins with its declaration.
            Assert.StartsWith("<?xml", File.ReadAllText(path));
            AssertSavesAndOpensBack(FileCompression.GZip);
            byte[] bytes = File.ReadAllBytes(path);
            // 0x1f 0x8b are the two GZip magic bytes, so the saved file really is compressed.
            Assert.Equal(new byte[] { 0x1f, 0x8b }, new[] { bytes[0], bytes[1] });

            files.Save(path, typeof(Sample), FileCompression.None, sample);
            // Reading plain XML as GZip must fail. Any exception type is accepted here.
            Assert.ThrowsAny<Exception>(() => files.Open(path, typeof(Sample), FileCompression.GZip));
        }

        [Fact]
        public void FailedOpenOrSaveLeavesTheFileFree()
        {
            files.Save(path, typeof(Sample), FileCompression.GZip, sample);
            // GZip bytes read as plain XML raise InvalidOperationException. The round trip that
            // follows proves the file was released.
            Assert.Throws<InvalidOperationException>(() => files.Open(path, typeof(Sample), FileCompression.None));
            AssertSavesAndOpensBack(FileCompression.None);

            // A string passed where typeof(Sample) is declared makes serialization throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => files.Save(path, typeof(Sample), FileCompression.None, "not a sample"));
            AssertSavesAndOpensBack(FileCompression.None);
        }
    }
}
