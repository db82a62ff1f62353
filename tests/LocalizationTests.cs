/*
 * Checks three layers of WiX localization lookup. WxlStringTable merges String elements, WxlLocale
 * loads a main file plus extension files, and the static WxlLocalization picks a locale from a
 * configuration, falling back to a default. Every file name carries a per-instance tag, so Dispose
 * can remove just this test's files from both the temporary folder and the assembly output folder.
 */
using System;
using System.IO;
using Xunit;

namespace Intel.SELVILIN.Bootstrapper.UX.Tests
{
    /// <summary>
    /// WxlLocalization is static, so classes using it share one collection and are not run in
    /// parallel.
    /// </summary>
    [Collection("WxlLocalization")]
    public class LocalizationTests : IDisposable
    {
        private readonly string _tag = Guid.NewGuid().ToString("N");
        private readonly string _outDir = Path.GetDirectoryName(typeof(WxlLocalization).Assembly.Location);
        private readonly string _tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public LocalizationTests()
        {
            Directory.CreateDirectory(_tempDir);
        }

        public void Dispose()
        {
            Directory.Delete(_tempDir, true);
            foreach (var file in Directory.GetFiles(_outDir, "*" + _tag + ".wxl"))
            {
                File.Delete(file);
            }
        }

        private static string Wxl(string strings)
        {
            // The elements sit in the WiX localization namespace, as in real .wxl files.
            return "<?xml version='1.0'?><WixLocalization Culture='xx-yy' Codepage='1252' xmlns='http://schemas.microsoft.com/wix/2006/localization'>" +
                strings + "</WixLocalization>";
        }

        private string Write(string dir, string name, string strings)
        {
            string path = Path.Combine(dir, name + _tag + ".wxl");
            File.WriteAllText(path, Wxl(strings));
            return path;
        }

        [Fact]
        public void StringTableIdsAreCaseInsensitiveAndAmpersandsReplaced()
        {
            var table = new WxlStringTable();
            // The XML parser decodes &amp; to &, and the table then turns each & into _; ids are
            // looked up without regard to case.
            table.LoadXml(Wxl("<String Id='Save_Exit'>Save &amp; Exit &amp;Now</String>"));

            Assert.Equal("Save _ Exit _Now", table.GetString("SAVE_EXIT"));
            Assert.Equal("Save _ Exit _Now", table.GetString("save_exit"));
            Assert.Null(table.GetString("Missing"));
            table.SetString("Added", "a");
            Assert.Equal("a", table.GetString("ADDED"));
        }

        [Fact]
        public void OverridableDecidesWhetherALaterDefinitionReplacesAString()
        {
            var table = new WxlStringTable();
            // Overridable='no' keeps the first value against later loads into the same table,
            // while an absent or YES value lets a later String with the same id, in any case,
            // replace it.
            table.LoadXml(Wxl("<String Id='Fixed' Overridable='no'>f</String><String Id='Plain'>p</String><String Id='Open' Overridable='YES'>o</String>"));
            table.LoadXml(Wxl("<String Id='plain'>p2</String><String Id='OPEN'>o2</String>"));

            Assert.Equal("p2", table.GetString("Plain"));
            Assert.Equal("o2", table.GetString("Open"));
            table.LoadXml(Wxl("<String Id='fixed'>f2</String>"));
            Assert.Equal("f", table.GetString("Fixed"));
        }

        [Fact]
        public void LocaleLoadsExtensionsInOrderAfterTheMainFile()
        {
            var locale = new WxlLocale("xx-yy", Write(_tempDir, "main", "<String Id='A'>main</String><String Id='B'>mainB</String>"));
            // Extensions apply in call order after the main file: A ends as ext2, B keeps the main
            // value, and C comes only from ext1.
            locale.Extend(Write(_tempDir, "ext1", "<String Id='A'>ext1</String><String Id='C'>c1</String>"));
            locale.Extend(Write(_tempDir, "ext2", "<String Id='A'>ext2</String>"));

            Assert.Equal("ext2", locale.GetString("A"));
            Assert.Equal("mainB", locale.GetString("B"));
            Assert.Equal("c1", locale.GetString("c"));
        }

        [Fact]
        public void UnknownLocaleFallsBackToTheDefault()
        {
            Write(_outDir, "def", "<String Id='Greeting'>default</String><String Id='Extra'>base</String>");
            Write(_outDir, "defext", "<String Id='Extra'>extended</String>");
            Write(_outDir, "qb", "<String Id='Greeting'>qb</String>");
            // The configuration names bare files, which Write placed in the assembly output
            // folder.
            WxlLocalization.LoadConfiguration(Xml.Parse("<WxlLocalization defaultLangId='fr-qq' defaultWxlFile='def" + _tag + ".wxl'" +
                " defaultExtendedWxlFile='defext" + _tag + ".wxl'><Locale Id='Qb-CC' WxlFile='qb" + _tag + ".wxl'/></WxlLocalization>"));

            // Locale matching ignores case and falls back from a language-only id, or an unknown
            // region, to the configured locale of the same language; LocaleId reports the
            // configured spelling Qb-CC.
            WxlLocalization.Locale = "QB-CC";
            Assert.Equal("qb", WxlLocalization.GetString("greeting"));
            Assert.Equal("Qb-CC", WxlLocalization.LocaleId);
            WxlLocalization.Locale = "qb";
            Assert.Equal("Qb-CC", WxlLocalization.LocaleId);
            WxlLocalization.Locale = "qb-DD";
            Assert.Equal("Qb-CC", WxlLocalization.LocaleId);

            // With no match the default id takes over, and the default extended file overrides
            // Extra.
            WxlLocalization.Locale = "zz-unknown";
            Assert.Equal("fr-qq", WxlLocalization.Locale);
            Assert.Equal("default", WxlLocalization.GetString("Greeting"));
            Assert.Equal("extended", WxlLocalization.GetString("Extra"));
            Assert.Equal("FRA", WxlLocalization.LookupLegacyTLcid());
        }

        [Theory]
        [InlineData("PT-BR", "PTB")]
        [InlineData("pt-AO", "PTG")]
        [InlineData("zh-sg", null)]
        public void LookupLegacyTLcidTriesTheFullIdThenTheLanguage(string lcid, string expected)
        {
            // PT-BR matches in full, pt-AO falls back to pt, and zh-sg finds neither its full id
            // nor zh.
            Assert.Equal(expected, WxlLocalization.LookupLegacyTLcid(lcid));
        }
    }
}
