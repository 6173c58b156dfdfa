/*
 * Checks that FileXml survives a trip through Serialize and Deserialize, that Deserialize reads
 * attribute values in any case, and how ToFileSize picks a unit. Describe turns each FileData into
 * one string, so two whole file lists can be compared in a single Assert.Equal.
 */
namespace ALTAVEX.Silverlight.FileUpload.Tests
{
    using System;
    using System.Linq;
    using Xunit;

    public class FileXmlTests
    {
        [Fact]
        public void SerializeThenDeserializeKeepsThePathsAndEachFile()
        {
            // The ampersands in the name and in the URL's query are characters that XML must
            // escape, so the round trip has to carry them through unchanged.
            var fileXml = new FileXml("items/42", "/files/items/42/");
            fileXml.Files.Add(new FileData { FileName = "notes & plans.txt", IsPrimary = true, FileType = FileType.Local, FileAction = FileAction.Delete });
            fileXml.Files.Add(new FileData { FileName = "http://localhost/a?b=1&c=2", FileType = FileType.Reference, FileAction = FileAction.Save });

            var read = FileXml.Deserialize(FileXml.Serialize(fileXml));

            Assert.Equal("items/42", read.ServerPath);
            Assert.Equal("/files/items/42/", read.ClientUrl);
            Assert.Equal(fileXml.Files.Select(Describe), read.Files.Select(Describe));
        }

        [Fact]
        public void DeserializeReadsNamesInAnyCaseAndNeedsServerPath()
        {
            // TRUE, reference and delete in odd case are expected to read as True, Reference and
            // Delete.
            var read = FileXml.Deserialize("<FileXml><ServerPath>p</ServerPath><ClientUrl>c</ClientUrl><Files>"
                + "<File IsPrimary=\"TRUE\" FileType=\"reference\" FileAction=\"delete\">a</File></Files></FileXml>");

            Assert.Equal("a|True|Reference|Delete", Describe(read.Files.Single()));
            // Without a ServerPath element the read is expected to fail with a
            // NullReferenceException rather than give an empty path.
            Assert.Throws<NullReferenceException>(() => FileXml.Deserialize("<FileXml><ClientUrl>c</ClientUrl><Files /></FileXml>"));
        }

        /// <summary>
        /// The argument is in kilobytes: 0.5 KB is expected as 512 Bytes, 1536 KB as 1.5 MB (1536 /
        /// 1024) and 3 × 1024 × 1024 KB as 3 GB.
        /// </summary>
        [Theory]
        [InlineData(0.5, "512 Bytes")]
        [InlineData(10, "10 KB")]
        [InlineData(1536, "1.5 MB")]
        [InlineData(3 * 1024 * 1024, "3 GB")]
        public void ToFileSizeNamesTheUnit(double kb, string text)
        {
            Assert.Equal(text, kb.ToFileSize());
        }

        private static string Describe(FileData file)
        {
            return file.FileName + "|" + file.IsPrimary + "|" + file.FileType + "|" + file.FileAction;
        }
    }
}
