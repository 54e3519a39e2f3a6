/*
 * Tests EventApiClient.LoadFromLocalPmsncAsync on *.json.pmsnc sync files. A missing or unparsable
 * file gives success false with a non-null Events list and stays where it is. A loaded file is
 * moved to a name ending in _import, with a timestamp when the plain name is taken.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace LocalOutlookSync.Tests
{
    public class LoadFromLocalPmsncTests
    {
        readonly global::EventApiClient api = new global::EventApiClient("http://localhost/webcal/locoutsy.php");
        /// <summary>
        /// A new temp folder per test, since xUnit creates an instance for each test.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pmsnc-" + Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public async Task NoFileOrInvalidJson_GivesNoSuccess()
        {
            // Im Programmordner (Testausgabe) liegt keine *.json.pmsnc
            Assert.False((await api.LoadFromLocalPmsncAsync()).success);
            Assert.False((await api.LoadFromLocalPmsncAsync(Path.Combine(dir, "fehlt.json.pmsnc"))).success);

            var bad = Path.Combine(dir, "kaputt.json.pmsnc");
            foreach (var text in new[] { "kein JSON", @"{""success"": tru" })
            {
                File.WriteAllText(bad, text);
                var result = await api.LoadFromLocalPmsncAsync(bad);
                Assert.False(result.success, text);
                Assert.NotNull(result.Events);
                Assert.True(File.Exists(bad));
            }
        }

        [Fact]
        public async Task ImportNameTaken_RenamesWithTimestamp()
        {
            var path = ProgramRun.WriteSyncFile(dir, "X.json.pmsnc");
            // Occupies the usual target name so the rename has to pick another; the old file must
            // stay untouched.
            File.WriteAllText(path + "_import", "alt");

            var result = await api.LoadFromLocalPmsncAsync(path);

            Assert.True(result.success);
            Assert.Equal("E-1", Assert.Single(result.Events).MP_DB_ID);
            Assert.False(File.Exists(path));
            Assert.Equal("alt", File.ReadAllText(path + "_import"));
            Assert.Single(Directory.GetFiles(dir, "X.json.pmsnc_*_import"));
        }
    }
}
