/*
 * Checks how MWGBundleDefinition turns a bundle definition document into a feature tree, package
 * parameters, typed engine variables and bundle settings. Each test builds its document with Load,
 * which puts the elements from Feature, plus any extra sections, into a fixed skeleton. That
 * skeleton's WxlLocalization element names a .wxl file that the constructor writes beside the
 * assembly and Dispose deletes. xUnit creates a new instance for every test, so each test gets its
 * own file name.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Intel.SELVILIN.Bootstrapper.UX.Tests
{
    /// <summary>
    /// Shares a collection with the other classes marked WxlLocalization, so xUnit runs none of
    /// them in parallel with this one; this class writes its .wxl file into the same assembly
    /// folder LocalizationTests uses.
    /// </summary>
    [Collection("WxlLocalization")]
    public class BundleDefinitionTests : IDisposable
    {
        /// <summary>
        /// Only the bare file name goes into the definition, while WxlPath places the file next to
        /// the assembly that defines WxlLocalization.
        /// </summary>
        private readonly string _wxl = "bundle-" + Guid.NewGuid().ToString("N") + ".wxl";

        public BundleDefinitionTests()
        {
            // A minimal localization file with a single string, so the defaultWxlFile named by
            // every definition exists.
            File.WriteAllText(WxlPath, "<WixLocalization Culture='xx'><String Id='S'>s</String></WixLocalization>");
        }

        private string WxlPath
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(WxlLocalization).Assembly.Location), _wxl); }
        }

        public void Dispose()
        {
            File.Delete(WxlPath);
        }

        private MWGBundleDefinition Load(string features, string rest = "")
        {
            var definition = new MWGBundleDefinition();
            // The package section always holds package P with properties A=1;B=2 and a non-Package
            // element with Id Q. The rest argument is appended after the feature definitions, for
            // sections such as Variables or BundleParams, and a fresh defaultLangId is used on
            // each call.
            definition.LoadXml(
                "<MWGBundleDefinition><WxlLocalization defaultLangId='b-" + Guid.NewGuid().ToString("N") + "' defaultWxlFile='" + _wxl + "'/>" +
                "<PackageParams><Package Id='P' Name='n'><Properties>A=1;B=2</Properties></Package><Other Id='Q'/></PackageParams>" +
                "<SelectableFeatureDefinitions>" + features + "</SelectableFeatureDefinitions>" + rest + "</MWGBundleDefinition>");
            return definition;
        }

        private static string Feature(string id, string parent, string package = "P", string packageFeature = null)
        {
            // An empty ParentName marks a root; the PackageFeature text is padded with spaces, so
            // lookups by the bare name rely on it being trimmed.
            return "<SelectableFeatureDef Id='" + id + "' ParentName='" + parent + "' PackageId='" + package + "'>" +
                (packageFeature == null ? "" : "<PackageFeature> " + packageFeature + " </PackageFeature>") + "</SelectableFeatureDef>";
        }

        [Fact]
        public void FeatureTreeLinksChildrenListedBeforeTheirParents()
        {
            // Children come before their parents here, down to the H chain listed fully reversed,
            // and an Other element reuses Id F1 without counting as a duplicate.
            var definition = Load(Feature("F2", "F1") + Feature("G3", "G2") + Feature("F1", "") + Feature("G1", "") +
                Feature("F3", "F1") + Feature("G2", "G1") + "<Other Id='F1'/>" + Feature("H3", "H2") + Feature("H2", "H1") + Feature("H1", "") +
                Feature("J2", "J1") + Feature("J3", "J2") + Feature("J1", ""));

            // Only roots are keys, in the order the roots themselves appear in the document.
            Assert.Equal(new[] { "F1", "G1", "H1", "J1" }, definition.SelectableFeatures.Keys.ToArray());
            Assert.Equal("H3", definition.SelectableFeatures["H1"].Children[0].Children[0].Id);
            Assert.Equal("J3", definition.SelectableFeatures["J1"].Children[0].Children[0].Id);
            // Siblings keep document order even though F2 was read before F1.
            Assert.Equal(new[] { "F2", "F3" }, definition.SelectableFeatures["F1"].Children.Select(c => c.Id).ToArray());
            var g2 = Assert.Single(definition.SelectableFeatures["G1"].Children);
            Assert.Equal("G2", g2.Id);
            Assert.Equal("G3", Assert.Single(g2.Children).Id);
            // The id lookup searches the whole tree and returns the same instance held in
            // Children, or null when no feature has the id.
            Assert.Same(g2.Children[0], definition.GetSelectableFeatureById("G3"));
            Assert.Null(definition.GetSelectableFeatureById("missing"));
        }

        [Fact]
        public void FeatureMigrationDeselectsEveryDisplayedFeature()
        {
            var definition = Load("<SelectableFeatureDef Id='R' Display='yes' Selected='yes'/>" +
                "<SelectableFeatureDef Id='N' ParentName='R' Display='yes' Selected='yes'/><SelectableFeatureDef Id='H' ParentName='N' Selected='yes'/>");
            // R and N are displayed and lose their selection at every depth, while H, with no
            // Display='yes', keeps Selected.
            definition.InitializeSelectableFeatureMigration();

            Assert.Equal(new[] { false, false, true }, new[] { "R", "N", "H" }.Select(id => definition.GetSelectableFeatureById(id).Selected).ToArray());
        }

        [Theory]
        [InlineData("<SelectableFeatureDef Id='A'/><SelectableFeatureDef Id='A'/>")]
        [InlineData("<SelectableFeatureDef Id='A'/><SelectableFeatureDef Id='B' ParentName='A'/><SelectableFeatureDef Id='B'/>")]
        [InlineData("<SelectableFeatureDef Id='A'/><SelectableFeatureDef Id='B' ParentName='Nobody'/>")]
        public void DuplicateIdsAndOrphansAreRejected(string features)
        {
            // Load must throw for an id repeated among roots, an id used as both child and root,
            // and a parent name no definition carries.
            Assert.Throws<ApplicationException>(() => Load(features));
        }

        [Fact]
        public void PackageAndFeatureLookupsFollowTheTree()
        {
            var definition = Load(Feature("A", "", "P", "f1") + Feature("B", "A") + Feature("C", "A", "Q", "f2") + Feature("D", "", "Q"));

            Assert.Equal("A", definition.GetSelectableFeatureByPackageFeature("P", "f1").Id);
            // A null package feature matches only a feature without one, so P resolves to the
            // child B, not to A with f1.
            Assert.Equal("B", definition.GetSelectableFeatureByPackageFeature("P", null).Id);
            Assert.Equal("C", definition.GetSelectableFeatureByPackageFeature("Q", "f2").Id);
            Assert.Equal("D", definition.GetSelectableFeatureByPackageFeature("Q", null).Id);
            // Package and feature must match together: f2 exists only under Q.
            Assert.Null(definition.GetSelectableFeatureByPackageFeature("P", "f2"));
            Assert.Null(definition.GetSelectableFeatureByPackageFeature("Z", null));
            // Only Package elements become entries; the Other element with Id Q does not, though
            // lookups on Q still find C and D.
            Assert.Equal(new[] { "P" }, definition.PackageParameterSet.Keys.ToArray());
            Assert.Equal("2", definition.PackageParameterSet["P"].GetProperty("B"));
        }

        [Fact]
        public void VariableSectionsDropNumbersAndVersionsThatDoNotParse()
        {
            // Element and attribute names match without regard to case (engineString, VALUE); the
            // numbers 4x and a missing value, the version one and the Unknown element are all
            // dropped.
            var definition = Load("", "<Variables><L10NString Id='L' Value='IDS_X' Condition='c'/><engineString id='S' VALUE='s'/>" +
                "<EngineNumeric Id='N1' Value='42'/><EngineNumeric Id='N2' Value='4x'/><EngineNumeric Id='N3'/>" +
                "<EngineVersion Id='V1' Value='1.2.3'/><EngineVersion Id='V2' Value='one'/><Unknown Id='U' Value='1'/></Variables>");

            var l10n = Assert.Single(definition.L10NStringVariables);
            Assert.Equal(new[] { "L", "IDS_X", "c" }, new[] { l10n.Id, l10n.Value, l10n.Condition });
            var s = Assert.Single(definition.StringVariables);
            Assert.Equal(new[] { "S", "s", null }, new[] { s.Id, s.Value, s.Condition });
            Assert.Equal("N1", Assert.Single(definition.NumericVariables).Id);
            Assert.Equal("V1", Assert.Single(definition.VersionVariables).Id);

            // When no entry of a kind survives, its list is null rather than empty.
            var none = Load("", "<Variables><EngineNumeric Id='N' Value='x'/></Variables>");
            Assert.Null(none.NumericVariables);
            Assert.Null(none.StringVariables);
        }

        [Fact]
        public void BundleParamsAreReadThroughTheDefinition()
        {
            // Of the two ProductName params the later wins; ID, id and KEY all name a param, a
            // nameless param is ignored, and ShowSaveSettings is read from its own element.
            var definition = Load("", "<BundleParams><BundleParam ID='ProductName' value='First'/><BundleParam id='ProductName' Value='Prod'/>" +
                "<ShowSaveSettings>False</ShowSaveSettings><BundleParam Value='ignored'/><BundleParam KEY='PreBundleVersionCutoff' VALUE='2.1'/></BundleParams>");
            Assert.Equal("Prod", definition.ProductName);
            Assert.False(definition.ShowSaveSettings);
            Assert.Equal(new Version(2, 1), definition.PreBundleVersionCutoff);

            var defaults = Load("");
            Assert.Null(defaults.ProductName);
            Assert.True(defaults.ShowSaveSettings);
            Assert.Equal(new Version(0, 0, 0, 0), defaults.PreBundleVersionCutoff);
            Assert.Null(defaults.LaunchConditions);
            Assert.Null(defaults.UpgradeCompatibility);

            // ShowSaveSettings takes boolean text such as True or False; yes throws
            // FormatException.
            Assert.Throws<FormatException>(() => Load("", "<BundleParams><ShowSaveSettings>yes</ShowSaveSettings></BundleParams>"));
        }
    }
}
