/*
 * Exercises the shell command helper and the assertion helpers. The first test checks captured
 * output, error text, exit code and a launch that does not wait. The second checks which exception
 * each assertion form throws, both as a static call and as an extension.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using IxdaLia.Pure.Exceptions;
using IxdaLia.Pure.Utils;
using Xunit;

namespace IxdaLia.Tests
{
    public class FoundationTests
    {
        [Fact]
        public async Task ExecuteShellCommand_RunsThroughTheShell_WaitsOrNot()
        {
            // The command is interpreted by a shell, so the quoting, the && chain and the stderr
            // redirection all take effect, and stdout and stderr come back in separate fields.
            var done = await AppUtils.ExecuteShellCommandAsync("echo \"a b\" && echo err >&2");
            Assert.True(done.IsSuccess);
            Assert.Equal("a b", done.Output.Trim());
            Assert.Equal("err", done.Error.Trim());

            var failed = await AppUtils.ExecuteShellCommandAsync("exit 3");
            Assert.False(failed.IsSuccess);
            Assert.Equal(3, failed.ExitCode);

            var marker = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // With these two flags the call is expected to return before the one-second sleep
            // ends, so the marker is still missing; the three-second delay lets the command create
            // it.
            var started = await AppUtils.ExecuteShellCommandAsync($"sleep 1; touch {marker}", true, false);
            Assert.True(started.IsSuccess);
            Assert.False(File.Exists(marker));
            await Task.Delay(3000);
            Assert.True(File.Exists(marker));
            File.Delete(marker);
        }

        [Fact]
        public void Assertions_ThrowTheirExceptions_AsCallsAndExtensions()
        {
            string none = null;
            // ParamName is expected to be the name of the variable passed in, not a text given by
            // the caller.
            Assert.Equal("none", Assert.Throws<ArgumentNullException>(() => none.AssertNotNull()).ParamName);
            Assert.Equal("x", "x".AssertArgumentNotNull("name"));
            Assert.Throws<AssertionException>(() => AppUtils.Assert(false, "m"));
            Assert.Throws<TimeoutException>(() => false.Assert(new TimeoutException()));
            Assert.Throws<ArgumentOutOfRangeException>(() => false.AssertDataValidation("m"));
            Assert.Throws<OperationValidationException>(() => AppUtils.AssertOperationValidation(false, "m"));
            Assert.Throws<ArgumentException>(() => Array.Empty<int>().AssertNotEmpty("items"));
        }
    }
}
