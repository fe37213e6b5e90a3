/*
 * Covers three groups of CommonAPIs helpers: turning integer lists into range text and back, IPv4
 * address checks, and zipping a folder tree and extracting it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using ZennoLix.Sign.Utility;

namespace signlib.Tests.Translator
{
    public class CommonAPIsTests
    {
        [Fact]
        public void RangeText_GroupsRuns_AndParsesBack()
        {
            // Input is unsorted and repeats 2; the output is sorted and deduplicated: 1,2,3 become
            // "1-3", 5 stays alone and 7,8 become "7-8", so a run of two still uses a dash.
            Assert.Equal("1-3, 5, 7-8", new List<int>() { 8, 1, 2, 3, 5, 7, 2 }.ConvertToRangeExpansion());
            // Same method called statically; 1 and 3 are not consecutive, so they stay separate.
            Assert.Equal("1, 3", CommonAPIs.ConvertToRangeExpansion(new List<int>() { 3, 1 }));
            // An empty list gives an empty string.
            Assert.Equal(string.Empty, CommonAPIs.ConvertToRangeExpansion(new List<int>()));

            // Parsing expands each range, giving 1,2,3 then 5 then 7,8.
            Assert.Equal(new List<int>() { 1, 2, 3, 5, 7, 8 }, CommonAPIs.ParseRangeExpansion("1-3, 5, 7-8"));
            // A reversed range or stray text empties the whole result.
            Assert.Empty(CommonAPIs.ParseRangeExpansion("1-3, 5-4"));
            Assert.Empty(CommonAPIs.ParseRangeExpansion("1-3x"));
        }

        [Fact]
        public void IPAddressChecks_NeedFourParts()
        {
            Assert.True(CommonAPIs.isIPAddressValid("192.168.1.20"));
            // A single number lacks the four dotted parts.
            Assert.False(CommonAPIs.isIPAddressValid("1"));
            // 300 is outside the 0 to 255 range of one part.
            Assert.False(CommonAPIs.isIPAddressValid("192.168.1.300"));

            // GetIPDomain drops the last of four parts; with only three parts it returns an empty
            // string.
            Assert.Equal("192.168.1", CommonAPIs.GetIPDomain("192.168.1.20"));
            Assert.Equal(string.Empty, CommonAPIs.GetIPDomain("192.168.1"));
        }

        [Fact]
        public void Zip_RoundTripsAFolder_AndReportsAMissingArchive()
        {
            string root = Path.Combine(Path.GetTempPath(), "signlib-zip-" + Guid.NewGuid().ToString("N"));
            string source = Path.Combine(root, "src");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "sub", "a.txt"), "content");
            try
            {
                var zip = new Uri(Path.Combine(root, "out.zip"));
                // The error out value doubles as the assertion message when creation fails.
                Assert.True(CommonAPIs.CreateZip(zip, new DirectoryInfo(source), out string error), error);
                Assert.True(CommonAPIs.ExtractZip(zip, new DirectoryInfo(Path.Combine(root, "dest")), out error), error);
                // The nested sub folder survives the round trip.
                Assert.Equal("content", File.ReadAllText(Path.Combine(root, "dest", "sub", "a.txt")));

                // A missing archive returns false with a non-empty error instead of throwing.
                Assert.False(CommonAPIs.ExtractZip(new Uri(Path.Combine(root, "none.zip")), new DirectoryInfo(Path.Combine(root, "x")), out error));
                Assert.NotEmpty(error);
            }
            finally
            {
                // Removes the whole temporary tree, archive included, even when an assertion
                // fails.
                Directory.Delete(root, true);
            }
        }
    }
}
