/*
 * Small unit tests for configuration, logging and helper classes, most of them building their
 * input from an XML string through Xml.Parse. Log keeps static state, so LogTests and
 * XmlValidatorTests share the Log collection and clear the engine and queue in their constructors.
 * LogTests records what reaches Burn through a proxy implementing IBootstrapperEngine. File-based
 * tests use unique temporary names and delete them in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml;
using Common.Configurations;
using Intel.SELVILIN.Bootstrapper.UX.Models;
using Intel.SELVILIN.Util;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Intel.SELVILIN.Bootstrapper.UX.Tests
{
    internal static class Xml
    {
        /// <summary>
        /// Returns the root element of a freshly parsed document; LocalizationTests also uses it
        /// for the WxlLocalization configuration.
        /// </summary>
        public static XmlElement Parse(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }
    }

    public class LaunchConditionsTests
    {
        [Fact]
        public void LaunchConditionsAreParsed()
        {
            // Element and attribute names match without regard to case. The empty maxVersion and
            // Message attributes do not clear values set earlier, and the 9.9 on the third element
            // does not replace 6.1.
            var conditions = new LaunchConditions(Xml.Parse(
                "<LaunchConditions><SupportOs maxVersion='10.0' Message='os'/><SupportOs minVersion='6.1' maxVersion='' Message=''/>" +
                "<supportos minVersion='9.9'/><MinBatteryLevel Message='bat'>20</MinBatteryLevel><requireprivileged MESSAGE='adm'/></LaunchConditions>"));

            Assert.Equal(new[] { "6.1", "10.0", "os", "bat", "adm" }, new[] { conditions.MinOSVersion, conditions.MaxOSVersion,
                conditions.UnsupportedOSErrorMessage, conditions.MinBatteryLevelErrorMessage, conditions.RequirePrivilegedErrorMessage });
            Assert.Equal(20, conditions.MinBatteryLevel);
            Assert.True(conditions.RequirePrivileged);
            // RequirePrivileged is true only when its element is present.
            Assert.False(new LaunchConditions(Xml.Parse("<LaunchConditions/>")).RequirePrivileged);
            // A battery level that is not a number throws FormatException.
            Assert.Throws<FormatException>(() => new LaunchConditions(Xml.Parse("<LaunchConditions><MinBatteryLevel>low</MinBatteryLevel></LaunchConditions>")));
        }

        /// <summary>
        /// The level has to exceed the minimum, so 20 against 20 fails and 21 passes, while a
        /// minimum of 0 passes a level of 0.
        /// </summary>
        [Theory]
        [InlineData(20, 20, false)]
        [InlineData(20, 21, true)]
        [InlineData(0, 0, true)]
        public void IsSufficientBatteryNeedsMoreThanTheMinimum(int minimum, int level, bool expected)
        {
            Assert.Equal(expected, new LaunchConditions { MinBatteryLevel = minimum }.IsSufficientBattery(level));
        }
    }

    public class PackageParamsTests
    {
        [Fact]
        public void PropertyStringRoundTripsWellFormedPairs()
        {
            // Leading spaces are trimmed, and a piece with no = (bad), two = (C=1=2) or no text is
            // dropped. B keeps its inner space, and A=3 replaces A=1 in A's original place, giving
            // A=3;B=x y; with a ; after every pair.
            var source = new PackageParams("P", "  A=1;B=x y;bad;C=1=2;;A=3;", true, true);
            Assert.Equal(new[] { "A", "B" }, source.Properties.Keys.ToArray());
            Assert.Equal("A=3;B=x y;", source.PropertyString);

            var copy = new PackageParams("Q", source.PropertyString, true, true);
            Assert.Equal(source.Properties, copy.Properties);
        }

        [Fact]
        public void InheritOverwritesExistingKeysAndKeepsOwnKeys()
        {
            // The trailing ; is optional on input.
            var target = new PackageParams("T", "A=1;K=k", true, true);
            var source = new PackageParams("S", "A=2;N=n", true, true);
            // Source values replace matching keys in place, new keys go at the end, and the source
            // is left unchanged.
            target.Inherit(source);

            Assert.Equal("A=2;K=k;N=n;", target.PropertyString);
            Assert.Equal("A=2;N=n;", source.PropertyString);
        }

        [Fact]
        public void XmlLoadAndSaveKeepIdsNamesAndProperties()
        {
            // Multiple Properties elements are joined in order, so A=1; and B=2 give A=1;B=2;. The
            // boolean attributes accept False and TRUE, while yes throws FormatException.
            var loaded = new PackageParams(Xml.Parse(
                "<Package Id='P' Name='N' Description='D' EnableRepair='False' EnableUninstall='TRUE'><Properties>A=1;</Properties><Properties>B=2</Properties></Package>"));
            Assert.Equal(new[] { "P", "N", "D", "A=1;B=2;" }, new[] { loaded.PackageId, loaded.Name, loaded.Description, loaded.PropertyString });
            Assert.False(loaded.EnableRepair);
            Assert.True(loaded.EnableUninstall);
            Assert.Throws<FormatException>(() => new PackageParams(Xml.Parse("<Package Id='P' EnableRepair='yes'/>")));

            var doc = new XmlDocument();
            var root = doc.CreateElement("PackageParams");
            // SaveXml writes Id, Name, Description and Properties but neither EnableRepair nor
            // EnableUninstall; a default instance writes no attributes and an empty Properties
            // element.
            new PackageParams(loaded).SaveXml(doc, root);
            new PackageParams().SaveXml(doc, root);
            Assert.Equal("<Package Id=\"P\" Name=\"N\" Description=\"D\"><Properties>A=1;B=2;</Properties></Package>", root.FirstChild.OuterXml);
            Assert.Equal(0, root.LastChild.Attributes.Count);
            Assert.Equal("", root.LastChild.SelectSingleNode("Properties").InnerText);

            var reloaded = new PackageParams("X", "Z=9", true, true);
            // LoadXml replaces the earlier Z=9 properties, and since the saved element carries no
            // EnableRepair attribute, EnableRepair is true rather than the False first loaded.
            reloaded.LoadXml(root.FirstChild);
            Assert.Equal("A=1;B=2;", reloaded.PropertyString);
            Assert.True(reloaded.EnableRepair);
        }
    }

    public class SetupFlagsTests
    {
        [Fact]
        public void AnUnsetAcceptUserCommandsStaysUnsetThroughSaveAndReload()
        {
            var doc = new XmlDocument();
            var root = doc.CreateElement("Configuration");
            // The child sets only UIMode; after saving and reloading, its unset AcceptUserCommands
            // must not overwrite the parent's no, while its UIMode full is taken over as
            // Display.Full.
            new SetupFlags(Xml.Parse("<SetupFlags><UIMode>full</UIMode></SetupFlags>")).SaveXml(doc, root);
            var parent = new SetupFlags(Xml.Parse("<SetupFlags><AcceptUserCommands>no</AcceptUserCommands></SetupFlags>"));

            parent.Inherit(new SetupFlags(root.FirstChild));
            Assert.False(parent.AcceptUserCommands);
            Assert.Equal(Display.Full, parent.UIMode);
        }
    }

    public class SelectableFeatureStateSettingTests
    {
        [Theory]
        [InlineData("YES", "1", true, true)]
        [InlineData("1", "no", true, false)]
        [InlineData("yess", "True", false, true)]
        public void FlagsAcceptYesTrueOrOneAndSaveAsYesNo(string display, string selected, bool isDisplayed, bool isSelected)
        {
            // YES, 1 and True count as true; anything else, such as yess or no, is false.
            var setting = new SelectableFeatureStateSetting(Xml.Parse("<SelectableFeature Id='F' Display='" + display + "' Selected='" + selected + "'/>"));
            Assert.Equal(new[] { isDisplayed, isSelected }, new[] { setting.Display, setting.Selected });

            var doc = new XmlDocument();
            var root = doc.CreateElement("SelectableFeatures");
            setting.SaveXml(doc, root);
            new SelectableFeatureStateSetting().SaveXml(doc, root);
            // Flags are saved as yes or no, and a default instance writes no Id and no for both
            // flags.
            Assert.Equal("<SelectableFeatures><SelectableFeature Id=\"F\" Display=\"" + (isDisplayed ? "yes" : "no") + "\" Selected=\"" +
                (isSelected ? "yes" : "no") + "\" /><SelectableFeature Display=\"no\" Selected=\"no\" /></SelectableFeatures>", root.OuterXml);
        }
    }

    [Collection("Log")]
    public class LogTests : IDisposable
    {
        private readonly List<string> _lines = new List<string>();
        private readonly Engine _engine;

        /// <summary>
        /// A RealProxy over IBootstrapperEngine: every call on its transparent proxy goes to
        /// Invoke, which records only Log calls, as level:message, and answers every call with a
        /// null return value.
        /// </summary>
        private class RecordingEngine : RealProxy
        {
            private readonly List<string> _lines;

            public RecordingEngine(List<string> lines) : base(typeof(IBootstrapperEngine))
            {
                _lines = lines;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodName == "Log")
                {
                    _lines.Add(call.Args[0] + ":" + call.Args[1]);
                }
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }

        public LogTests()
        {
            var proxy = (IBootstrapperEngine)new RecordingEngine(_lines).GetTransparentProxy();
            // The proxy is wrapped in the WiX Engine through its non-public constructor, as
            // BurnHost's engine is in ScreenCommandTests.
            _engine = (Engine)Activator.CreateInstance(typeof(Engine), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { proxy }, null);
            // Log is static, so detaching any engine and discarding queued entries gives every
            // test the same start.
            Log.SetBurnEngine(null);
            Log.Flush(false);
        }

        public void Dispose()
        {
            Log.SetBurnEngine(null);
            // Also restores Message as the level, undoing the Warning level set in
            // LevelFiltersOutLessSevereEntries.
            Log.Level = LogMessageType.Message;
            Log.Flush(false);
        }

        [Fact]
        public void EntriesAreQueuedUntilTheEngineIsSetAndFlushedOnTheNextEntry()
        {
            Log.Message("m {0}", 1);
            Log.Warning("w");
            Log.SetBurnEngine(_engine);
            // Setting the engine does not send the queue on its own; the next entry sends the
            // queued entries first, in order, then itself, all at Verbose with a Warning: or
            // Error: prefix where one applies.
            Assert.Empty(_lines);

            Log.Error("e {0}", "x");
            Assert.Equal(new[] { "Verbose:m 1", "Verbose:Warning: w", "Verbose:Error: e x" }, _lines.ToArray());
            Assert.Empty(Log.Flush());
        }

        [Fact]
        public void LevelFiltersOutLessSevereEntries()
        {
            Log.Level = LogMessageType.Warning;
            Log.Notice("queued");
            // The level filters only what is sent to the engine: the Notice is still queued, and
            // Flush(false) removes and returns it, so it never reaches the engine later.
            Assert.Equal(new[] { "Notice: queued" }, Log.Flush(false).Select(m => m.Message).ToArray());

            Log.SetBurnEngine(_engine);
            Log.Message("m");
            Log.Notice("n");
            Log.Warning("w");
            Log.Error("e");
            // With the engine set, Message and Notice fall below Warning and are dropped.
            Assert.Equal(new[] { "Verbose:Warning: w", "Verbose:Error: e" }, _lines.ToArray());
        }
    }

    [Collection("Log")]
    public class XmlValidatorTests
    {
        public XmlValidatorTests()
        {
            Log.SetBurnEngine(null);
            Log.Flush(false);
        }

        [Fact]
        public void RequiredLookupsOnAMissingNodeLogAnError()
        {
            // Each of the five lookups on a null node with required true returns its empty or
            // default result and logs one error; with no engine set, the errors stay queued for
            // Flush(false) to count.
            Assert.Null(XmlValidator.GetChildNode(null, "Tag", true));
            Assert.Empty(XmlValidator.GetChildNodes(null, "Tag", true));
            Assert.Equal("d", XmlValidator.GetAttribute(null, "Attr", true, "d"));
            Assert.Null(XmlValidator.GetValue(null, null, true));
            Assert.Null(XmlValidator.GetValue(null, "Attr", true));
            Assert.Equal(5, Log.Flush(false).Count(m => m.Message.StartsWith("Error: ")));
        }
    }

    public class XmlManagerTests
    {
        [Fact]
        public void DecryptingCorruptCipherDataThrows()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Settings><Value>secret</Value></Settings>");
            // Encrypt leaves a CipherValue element, whose text is then replaced with other base64
            // data; Decrypt must throw CryptographicException or a type derived from it.
            XmlManager.Encrypt(doc);
            var cipher = doc.GetElementsByTagName("CipherValue")[0];
            cipher.InnerText = Convert.ToBase64String(new byte[40]);

            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => XmlManager.Decrypt(doc));
        }
    }

    public class HResultTests
    {
        [Theory]
        [InlineData(0, true)]
        [InlineData(-1, false)]
        public void NonNegativeValuesSucceed(int hr, bool succeeded)
        {
            // The sign decides: 0 succeeds and -1 fails, and ToString gives succeeded or failed.
            Assert.Equal(succeeded, HResult.Succeeded(hr));
            Assert.Equal(!succeeded, HResult.Failed(hr));
            Assert.Equal(succeeded ? "succeeded" : "failed", HResult.ToString(hr));
        }
    }

    public class ConfigurationHelperTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dat");

        public void Dispose()
        {
            File.Delete(_file);
        }

        [Fact]
        public void ReadsTrimmedKeyValueLinesAndSkipsBlankOnes()
        {
            // Lines are trimmed and blank ones skipped; Path=a=b reads as a, so text after a
            // second = is lost.
            File.WriteAllLines(_file, new[] { "  OptIn=1  ", "", "   ", "Path=a=b" });
            var config = new ConfigurationHelper(_file);
            Assert.Equal("1", config.ReadSettings("OptIn"));
            Assert.Equal("a", config.ReadSettings("Path"));
            Assert.Null(config.ReadSettings("Missing"));
        }

        [Theory]
        [InlineData("NoEquals", typeof(IndexOutOfRangeException))]
        [InlineData("A=1\nA=2", typeof(ArgumentException))]
        public void MalformedFilesAreRejected(string content, Type exception)
        {
            File.WriteAllText(_file, content);
            // Both errors come from the constructor: a line without = throws
            // IndexOutOfRangeException, and a repeated key throws ArgumentException.
            Assert.Throws(exception, () => new ConfigurationHelper(_file));
        }
    }

    public class ToolsTests
    {
        [Theory]
        [InlineData("C:\\Program Files\\Intel", true)]
        [InlineData(null, false)]
        [InlineData("", false)]
        [InlineData("C:\\a;b", false)]
        [InlineData("C:\\caf\u00e9", false)]
        [InlineData("C:\\a\0b", false)]
        public void IsValidInstallPathRejectsEmptyInvalidNonAsciiAndSemicolonPaths(string path, bool expected)
        {
            // Null, empty, a semicolon, a non-ASCII character and an embedded NUL are all refused;
            // a plain path with spaces passes.
            Assert.Equal(expected, Tools.IsValidInstallPath(path));
        }

        [Fact]
        public void ProcessExecutionWaitsForExitWithoutALimitByDefault()
        {
            string error;
            // The call must return once the 0.3-second sleep ends, reporting success with an empty
            // error string.
            Assert.True(Tools.SimpleProcessExecution("sh", "-c \"sleep 0.3\"", out error, true));
            Assert.Equal("", error);
        }
    }
}
