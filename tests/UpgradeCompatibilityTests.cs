/*
 * xUnit tests that build UpgradeInfo and UpgradeCompatibility objects from inline XML. UpgradeInfo
 * reads version bounds and include flags from element attributes, and ContainsVersion is checked
 * against them. UpgradeCompatibility applies the matching package's SupportedUpgrade rules when it
 * has any and falls back to a major-version gap check otherwise.
 */
using System;
using Xunit;

namespace Intel.SELVILIN.Bootstrapper.UX.Tests
{
    public class UpgradeCompatibilityTests
    {
        /// <summary>
        /// By default the minimum bound is included and the maximum is excluded. 'No', empty or '1'
        /// give false and 'TRUE' gives true. Empty bounds are open, so 99.0 passes.
        /// </summary>
        [Theory]
        [InlineData("minVersion='1.0' maxVersion='2.0'", "1.0", true)]
        [InlineData("minVersion='1.0' maxVersion='2.0'", "2.0", false)]
        [InlineData("minVersion='1.0' maxVersion='2.0'", "0.9", false)]
        [InlineData("minVersion='1.0' IncludeMinVersion='No'", "1.0", false)]
        [InlineData("maxVersion='2.0' IncludeMaxVersion='TRUE'", "2.0", true)]
        [InlineData("maxVersion='2.0' IncludeMaxVersion='1'", "2.0.1", false)]
        [InlineData("maxVersion='2.0' IncludeMaxVersion=''", "2.0", false)]
        [InlineData("minVersion='' maxVersion=''", "99.0", true)]
        public void VersionRangeHonoursInclusiveAndExclusiveBounds(string attributes, string version, bool expected)
        {
            var info = new UpgradeInfo(UpgradeInfoType.Supported, Xml.Parse("<SupportedUpgrade " + attributes + "/>"));
            Assert.Equal(expected, info.ContainsVersion(new Version(version)));
        }

        /// <summary>
        /// '1' parses as a flag in the cases above, so only unrecognised words such as 'maybe' or
        /// '2' throw.
        /// </summary>
        [Theory]
        [InlineData("IncludeMinVersion='maybe'")]
        [InlineData("IncludeMaxVersion='2'")]
        public void BadBooleanAttributeIsRejected(string attributes)
        {
            Assert.Throws<ApplicationException>(() => new UpgradeInfo(UpgradeInfoType.Supported, Xml.Parse("<SupportedUpgrade " + attributes + "/>")));
        }

        [Fact]
        public void IsSupportedUpgradeUsesThePackageRulesWhenPresent()
        {
            var compat = new UpgradeCompatibility(Xml.Parse(
                "<UpgradeCompatibility><!-- c --><SupportedUpgrade PackageId='P' minVersion='1.0' maxVersion='2.0' Message='M1'/>" +
                "<SupportedUpgrade PackageId='P' minVersion='3.0' maxVersion='4.0' Message='M2'/><Other PackageId='P' minVersion='2.0'/>" +
                "<UnsupportedUpgrade upgradeCode='{U}' maxVersion='1.0'/></UpgradeCompatibility>"));

            // With rules present, install 9.0 over 1.5 still passes, so the rules replace the
            // major-gap fallback.
            Assert.True(compat.IsSupportedUpgrade("P", new Version(1, 5), new Version(9, 0)));
            Assert.True(compat.IsSupportedUpgrade("P", new Version(3, 5), new Version(4, 0)));
            // 2.5 falls between both ranges. The Other element's minVersion 2.0 would cover it, so
            // only SupportedUpgrade elements count.
            Assert.False(compat.IsSupportedUpgrade("P", new Version(2, 5), new Version(2, 6)));
            // After a failure, the message comes from the last rule tried.
            Assert.Equal("M2", compat.LastErrorMessageId);
            // UnsupportedUpgrade entries are keyed by upgradeCode.
            Assert.Single(compat.UnsupportedUpgradeInfo["{U}"]);
        }

        /// <summary>
        /// Majors 2 to 4 is a gap of 2 and passes. Majors 2 to 5 is a gap of 3 and fails, with no
        /// message set.
        /// </summary>
        [Theory]
        [InlineData("2.0", "4.9", true)]
        [InlineData("2.9", "5.0", false)]
        public void IsSupportedUpgradeWithoutRulesRefusesMoreThanTwoMajorVersionsNewer(string detected, string install, bool expected)
        {
            var compat = new UpgradeCompatibility(Xml.Parse("<UpgradeCompatibility><SupportedUpgrade PackageId='Other' minVersion='9.0'/></UpgradeCompatibility>"));
            Assert.Equal(expected, compat.IsSupportedUpgrade("P", new Version(detected), new Version(install)));
            Assert.Null(compat.LastErrorMessageId);
        }
    }
}
