/*
 * Checks CommandLineOptions: options are registered by name with |-separated aliases, Parse reads
 * one command line string, and GetSwitch and GetValue report the result. Options registers the
 * quiet switch and the dir value that every test uses.
 */
using System;
using Xunit;

namespace Intel.SELVILIN.Bootstrapper.UX.Tests
{
    public class CommandLineOptionsTests
    {
        private static CommandLineOptions Options()
        {
            var options = new CommandLineOptions();
            options.AddSwitch("quiet", "/q|-quiet");
            options.AddValue("dir", "-d|/dir|installdir");
            return options;
        }

        /// <summary>
        /// Matching is case-sensitive (/Q is not /q), words without a / or - prefix are not
        /// options, and unknown options are skipped along with the word that follows them.
        /// </summary>
        [Theory]
        [InlineData("/q -d x", true, "x")]
        [InlineData("-quiet /installdir x", true, "x")]
        [InlineData("/Q q d x", false, null)]
        [InlineData("/unknown -zz y /q", true, null)]
        public void AliasesWorkWithSlashOrDashAndUnknownArgumentsAreSkipped(string cmdLine, bool quiet, string dir)
        {
            var options = Options();
            options.Parse(cmdLine);
            Assert.Equal(quiet, options.GetSwitch("quiet"));
            Assert.Equal(dir, options.GetValue("dir"));
        }

        /// <summary>
        /// Switches and values share one alias set, and the / or - prefix is ignored when
        /// comparing, so x|-x clashes with itself and quiet clashes with -quiet.
        /// </summary>
        [Theory]
        [InlineData(true, "x|-x")]
        [InlineData(true, "-d")]
        [InlineData(true, "installdir")]
        [InlineData(false, "/x|x")]
        [InlineData(false, "/q")]
        [InlineData(false, "quiet")]
        public void DuplicateAliasIsRejected(bool asSwitch, string aliases)
        {
            var options = Options();
            Assert.Throws<ArgumentException>(() =>
            {
                if (asSwitch)
                {
                    options.AddSwitch("new", aliases);
                }
                else
                {
                    options.AddValue("new", aliases);
                }
            });
        }

        [Fact]
        public void QuotedValueKeepsSpacesAndEscapedQuotes()
        {
            var options = Options();
            options.Parse("/d \"C:\\Program Files\\X\" /q");
            Assert.Equal("C:\\Program Files\\X", options.GetValue("dir"));
            Assert.True(options.GetSwitch("quiet"));

            options = Options();
            // Escaped quotes end up in the value with their backslashes kept.
            options.Parse("-d \"say \\\"hi\\\" now\"");
            Assert.Equal("say \\\"hi\\\" now", options.GetValue("dir"));
        }

        /// <summary>
        /// A value option has no value when it comes last or is followed by anything starting with
        /// / or -, even the unregistered -1.
        /// </summary>
        [Theory]
        [InlineData("/d")]
        [InlineData("/d /q")]
        [InlineData("/d -1")]
        [InlineData("/d a -dir")]
        public void ValueOptionWithoutValueThrows(string cmdLine)
        {
            Assert.Throws<ArgumentException>(() => Options().Parse(cmdLine));
        }

        [Fact]
        public void RepeatedValueLastWinsAndRepeatedSwitchStaysOn()
        {
            var options = Options();
            // Each alias of dir overwrites the earlier value.
            options.Parse("/d a /q -dir b -quiet /installdir c");
            Assert.Equal("c", options.GetValue("dir"));
            Assert.True(options.GetSwitch("quiet"));
        }
    }
}
