/*
 * Each test gets its own temporary appdata folder through the environment variable, kept apart by
 * xUnit's fresh class instance per test and by Dispose after it; the tests check what the
 * TRfemLicense component writes into TRfem.lic there, and which outputs, message and warnings it
 * gives.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace TRfemGH.Tests
{
    /// <summary>
    /// Each test points appdata at a fresh folder, where TRfemLicense and poissonvol keep the key.
    /// </summary>
    public class LicenseTests : IDisposable
    {
        /// <summary>
        /// Forty characters, the length that the short-key warning asks for.
        /// </summary>
        private const string Key = "0123456789abcdefghijklmnopqrstuvwxyz0123";
        private readonly string appdata = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string licence;

        public LicenseTests()
        {
            Directory.CreateDirectory(appdata);
            Environment.SetEnvironmentVariable("appdata", appdata);
            licence = Path.Combine(appdata, "TRfem.lic");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("appdata", null);
            Directory.Delete(appdata, true);
        }

        [Fact]
        public void AShortKeyIsRejected()
        {
            // The file exists but is empty, so the assertions below show that a rejected key
            // writes nothing and sets no output.
            File.WriteAllText(licence, "");
            var lic = new TRfemLicense().Solve(("license key", "abc"));
            Assert.Equal("You provided a license key but it's only 3 characters long. We need 40.", lic.Warnings().Single());
            Assert.All(lic.Params.Output, p => Assert.Empty(p.Data));
            Assert.Equal("", File.ReadAllText(licence));
        }

        [Fact]
        public void AKeyIsStoredFilteredIntoAnExistingFile()
        {
            File.WriteAllText(licence, "");
            // The stored key equals Key exactly, so the hyphen, the spaces, the punctuation and
            // the capitals A, B and X around it are dropped, while its 40 characters keep their
            // order.
            var lic = new TRfemLicense().Solve(("license key", "AB-" + Key.Substring(0, 20) + " X!?" + Key.Substring(20) + "."));
            Assert.Equal(Key, File.ReadAllText(licence));
            Assert.Equal(Key, lic.Out<string>("license key").Single());
            Assert.Equal("Pro expired", lic.Message);
            Assert.EndsWith("Pro licence expired.", lic.Out<string>("License info").Single());
        }

        [Fact]
        public void WithoutAFileNothingIsWrittenAndNoLeaseIsGiven()
        {
            var lic = new TRfemLicense().Solve(("license key", Key));
            Assert.False(File.Exists(licence));
            Assert.Matches("^License key file .*TRfem.lic not found$", lic.Out<string>("license key").Single());
            Assert.Equal("Free expired", lic.Message);
            // ToShortDateString uses the current culture on both sides, so the comparison holds in
            // any locale.
            Assert.Equal(DateTime.MinValue.ToShortDateString(), lic.Out<string>("lease start").Single());
            Assert.Equal(DateTime.MinValue.ToShortDateString(), lic.Out<string>("lease end").Single());
            Assert.Equal(ghcomponentInfo.version, lic.Out<string>("version").Single());
        }
    }
}
