/*
 * Tests BootstrapperUtilityActionPlan: saving a plan to XML and loading it back, how loading
 * treats unknown elements and odd parameters, running one named sequence, and the settings file
 * BSUtilityCacheSettingsFile writes. xUnit makes a new instance for each test, so each test gets
 * its own temporary directory from the constructor, and Dispose deletes it with everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Intel.SELVILIN.Bootstrapper.UX.Tests
{
    public class BootstrapperUtilityActionPlanTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public BootstrapperUtilityActionPlanTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Stands in for a real action: Install only appends its Id to a shared log and reports
        /// success, so a test can see which actions ran and in what order.
        /// </summary>
        private class RecordingAction : BootstrapperUtilityAction
        {
            private readonly List<string> _log;

            public RecordingAction(string id, List<string> log) : base(id)
            {
                _log = log;
            }

            public override bool Install()
            {
                _log.Add(Id);
                return true;
            }
        }

        [Fact]
        public void SavedPlanLoadsBackWithSameSequencesOrderIdsAndParameters()
        {
            var plan = new BootstrapperUtilityActionPlan();
            // ExecuteBefore is set on the object while null is passed to PlanAction below; the
            // loaded plan still shows kept, so a null argument leaves the existing value in place.
            var dell = new BSUtilityPublishDellSettings("dell") { ExecuteBefore = "kept" };
            // The third argument ends up in ExecuteBefore and the fourth in ExecuteAfter, as the
            // expected rows below show.
            plan.PlanAction(new BSUtilityCacheSettingsFile("cache", "s.xml", "dest", "cfg", "C:\\dir"), "Install", null, "cleanup");
            plan.PlanAction(new BSUtilityWindowsUpdateCleanup("cleanup"), "Install", "dell", null);
            plan.PlanAction(dell, "Install", null, null);
            plan.PlanAction(new BSUtilityRemoveRelatedOrphan("orphan", "{1234}"), "Uninstall", null, null);
            string file = Path.Combine(_dir, "plan.xml");
            plan.SaveXmlFile(file);

            var loaded = new BootstrapperUtilityActionPlan();
            loaded.LoadXmlFile(file);

            // string.Join turns a null ExecuteBefore or ExecuteAfter into an empty segment, hence
            // the double spaces; rows follow planning order within each sequence, not the before
            // and after names.
            Assert.Equal(new[]
            {
                "Install BSUtilityCacheSettingsFile cache  cleanup",
                "Install BSUtilityWindowsUpdateCleanup cleanup dell ",
                "Install BSUtilityPublishDellSettings dell kept ",
                "Uninstall BSUtilityRemoveRelatedOrphan orphan  ",
            }, loaded.SequenceTable.SelectMany(s => s.Value.Select(a => string.Join(" ", s.Key, a.GetType().Name, a.Id, a.ExecuteBefore, a.ExecuteAfter))));
            var cache = (BSUtilityCacheSettingsFile)loaded.SequenceTable["Install"][0];
            Assert.Equal(new[] { "s.xml", "dest", "cfg", "C:\\dir" },
                new[] { cache.SettingsSourcePath, cache.SettingsDestinationPath, cache.EffectiveConfiguration, cache.EffectiveInstallDir });
            Assert.Equal("{1234}", ((BSUtilityRemoveRelatedOrphan)loaded.SequenceTable["Uninstall"][0]).OrphanProductCode);
        }

        [Fact]
        public void UnknownActionElementsAreSkipped()
        {
            var plan = new BootstrapperUtilityActionPlan();
            plan.PlanAction(new BSUtilityWindowsUpdateCleanup("old"), "Old", null, null);
            plan.LoadXml(
                "<BootstrapperUtilitySettings><Sequence Name='S'>" +
                "<Bogus Id='x'/><!-- note --><UtilityAction Id='y'/>" +
                "<CacheSettings Id='c'><Parameter Name='SourcePath'>inner</Parameter><Parameter Name='Other' Value='o'/>" +
                "<Parameter Name='DestPath' Value='attr'>text</Parameter></CacheSettings>" +
                "<RemoveRelatedOrphan Id='r'><Parameter Name='OrphanProductCode' Value='{1}'/><Parameter Name='OrphanProductCode'>{2}</Parameter></RemoveRelatedOrphan>" +
                "</Sequence><Other Name='T'/></BootstrapperUtilitySettings>");

            // Only S remains: loading replaced the Old sequence planned above, and the Other
            // element is not read as a sequence.
            Assert.Equal(new[] { "S" }, plan.SequenceTable.Keys.ToArray());
            var actions = plan.SequenceTable["S"];
            // The Bogus and UtilityAction elements and the comment node yield no actions, while
            // known elements keep their document order.
            Assert.Equal(new[] { "c", "r" }, actions.Select(a => a.Id).ToArray());
            var cache = (BSUtilityCacheSettingsFile)actions[0];
            // SourcePath had no Value attribute, so its inner text was used; the parameter named
            // Other is ignored.
            Assert.Equal("inner", cache.SettingsSourcePath);
            // DestPath had both an attribute and text, and the Value attribute wins.
            Assert.Equal("attr", cache.SettingsDestinationPath);
            // No parameter set it, so it stays null.
            Assert.Null(cache.EffectiveConfiguration);
            // OrphanProductCode appeared twice, and the later one, given as text, wins.
            Assert.Equal("{2}", ((BSUtilityRemoveRelatedOrphan)actions[1]).OrphanProductCode);
        }

        [Fact]
        public void InstallRunsNamedSequenceInOrderAndUnknownNameDoesNothing()
        {
            var log = new List<string>();
            var plan = new BootstrapperUtilityActionPlan();
            plan.PlanAction(new RecordingAction("b", log), "S", null, null);
            plan.PlanAction(new RecordingAction("other", log), "T", null, null);
            plan.PlanAction(new RecordingAction("a", log), "S", null, null);
            plan.PlanAction(new RecordingAction("c", log), "S", null, null);

            // An unknown sequence name runs nothing and does not throw.
            plan.Install("missing");
            Assert.Empty(log);
            plan.Install("S");
            // Actions run in the order they were planned, not sorted by Id, and sequence T is not
            // touched.
            Assert.Equal(new[] { "b", "a", "c" }, log.ToArray());
        }

        [Fact]
        public void CacheSettingsInstallWritesSettingsFileIntoDestination()
        {
            string src = Path.Combine(_dir, "src");
            string dest = Path.Combine(_dir, "dest");
            Directory.CreateDirectory(src);
            Directory.CreateDirectory(dest);
            string source = Path.Combine(src, "Settings.xml");
            File.WriteAllText(source, "<SELVILINInstallerSettings><Keep>1</Keep></SELVILINInstallerSettings>");

            // Install returns true and writes into dest a Settings.xml that keeps the source's
            // elements and adds EffectiveConfig and EffectiveInstallDir.
            Assert.True(new BSUtilityCacheSettingsFile("c", source, dest, "Corporate", "C:\\Target").Install());

            var doc = new XmlDocument();
            doc.Load(Path.Combine(dest, "Settings.xml"));
            Assert.Equal("1", doc.SelectSingleNode("/SELVILINInstallerSettings/Keep").InnerText);
            Assert.Equal("Corporate", doc.SelectSingleNode("/SELVILINInstallerSettings/EffectiveConfig").InnerText);
            Assert.Equal("C:\\Target", doc.SelectSingleNode("/SELVILINInstallerSettings/EffectiveInstallDir").InnerText);
            // The source file must be left unchanged.
            Assert.DoesNotContain("Effective", File.ReadAllText(source));
        }
    }
}
