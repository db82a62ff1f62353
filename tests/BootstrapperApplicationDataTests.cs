/*
 * Checks how BootstrapperApplicationData reads a WiX BootstrapperApplicationData document: it
 * builds a feature tree from parent links, totals the required drive space under package and
 * feature exclusions, and looks up a package's payload file name. Each test loads its own copy of
 * the fixed XML below, so exclusions added in one test never reach another.
 */
using System.Linq;
using Xunit;

namespace Intel.SELVILIN.Bootstrapper.UX.Tests
{
    public class BootstrapperApplicationDataTests
    {
        /// <summary>
        /// P1's features are listed child first (C, then B, then A) to test out-of-order linking, O
        /// names a parent that does not exist, and P2 has two payloads of which only one carries
        /// the package's own id.
        /// </summary>
        private const string Xml =
            "<BootstrapperApplicationData xmlns='http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData'>" +
            "<WixPackageProperties Package='P1' PackageSize='10' DownloadSize='5' InstalledSize='1000' />" +
            "<WixPackageProperties Package='P2' PackageSize='1' DownloadSize='2' InstalledSize='300' />" +
            "<WixPackageFeatureInfo Package='P1' Feature='C' Parent='B' Size='4' />" +
            "<WixPackageFeatureInfo Package='P1' Feature='B' Parent='A' Size='20' />" +
            "<WixPackageFeatureInfo Package='P1' Feature='A' Parent='' Size='100' />" +
            "<WixPackageFeatureInfo Package='P2' Feature='X' Parent='' Size='50' />" +
            "<WixPackageFeatureInfo Package='P1' Feature='O' Parent='Missing' Size='7000' />" +
            "<WixPayloadProperties Payload='P1' Package='P1' Name='p1.msi' />" +
            "<WixPayloadProperties Payload='cab' Package='P2' Name='p2.cab' />" +
            "<WixPayloadProperties Payload='P2' Package='P2' Name='p2.msi' />" +
            "</BootstrapperApplicationData>";

        private static BootstrapperApplicationData Load()
        {
            var data = new BootstrapperApplicationData();
            data.LoadXml(Xml);
            return data;
        }

        [Fact]
        public void FeatureTreePlacesChildrenListedBeforeParentsAndLeavesOrphansOut()
        {
            var tree = Load().FeatureTree;
            // Only features with an empty Parent become roots; O is dropped along with its 7000
            // because its parent Missing is never found.
            Assert.Equal(new[] { "A", "X" }, tree.Keys.OrderBy(k => k).ToArray());
            var b = Assert.Single(tree["A"].Children).Value;
            Assert.Equal("B", b.Feature);
            Assert.Equal("C", Assert.Single(b.Children).Key);
            Assert.Empty(tree["X"].Children);
        }

        [Theory]
        [InlineData("", "", 192)]
        [InlineData("", "B", 168)]
        [InlineData("", "A", 68)]
        [InlineData("", "X", 442)]
        [InlineData("P2", "", 139)]
        [InlineData("P1", "B", 53)]
        public void RequiredSpaceLeavesOutExcludedPackagesAndFeatureSubtrees(string packages, string features, long expected)
        {
            var data = Load();
            Assert.Equal(192, data.RequiredDriveSpace);
            foreach (var p in packages.Split(',').Where(s => s.Length > 0))
            {
                data.AddPackageExclusion(p);
            }
            foreach (var f in features.Split(',').Where(s => s.Length > 0))
            {
                data.AddFeatureExclusion(f);
            }
            Assert.Equal(expected, data.RequiredDriveSpace);
            // ClearAllExclusions must drop package and feature exclusions together, which brings
            // the total back to 192.
            data.ClearAllExclusions();
            Assert.Equal(192, data.RequiredDriveSpace);
        }

        [Fact]
        public void GetPayloadFilenameReturnsThePackagesOwnPayload()
        {
            var data = Load();
            Assert.Equal("p1.msi", data.GetPayloadFilename("P1"));
            Assert.Equal("p2.msi", data.GetPayloadFilename("P2"));
            // cab is a payload id and not a package id, so no file name comes back.
            Assert.Null(data.GetPayloadFilename("cab"));
        }
    }
}
