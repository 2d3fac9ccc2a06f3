/*
 * Checks the license rules below the user interface: the key validator, the LicenseManager's
 * online register and validate calls when no key has been accepted, and the repository that reads
 * and writes the license file. Each test that writes the file deletes it afterwards.
 */
using System.IO;
using NorroRa.Models;
using SELDAZO.Validation;
using Xunit;

namespace NorroRa.Tests
{
    [Collection("AppData")]
    public class LicenseTests
    {
        [Fact]
        public void KeyOfWrongLengthOrWithWrongChecksumIsRefused()
        {
            // Too short: two groups, where the keys used elsewhere have six.
            Assert.Equal(LicenseKeyValidator.KeyValidationResult.Invalid, LicenseKeyValidator.ValidateLicenseKey("norrora", "ABCDE-FGHIJ"));
            // Six five-letter groups and still refused, so the shape of a key is not enough to
            // make it valid.
            Assert.Equal(LicenseKeyValidator.KeyValidationResult.Invalid, LicenseKeyValidator.ValidateLicenseKey("norrora", "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-ZABCD"));
        }

        [Fact]
        public async System.Threading.Tasks.Task WithoutLicenseFileOrWithUnverifiedKeyTheProgramStaysUnlicensed()
        {
            File.Delete(LicenseInformationRepository.LicenseFilePath);
            LicenseManager licenseManager = await LicenseManager.GetLicenseManagerAsync();
            // With no file there is nothing to validate, and the manager stays unlicensed.
            await licenseManager.ValidateLicenseInformationOnlineFromLocalFileAsync();
            Assert.False(licenseManager.IsLicenseValid);

            await licenseManager.RegisterLicenseOnlineAsync("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-ZABCD", "Test User", "user@example.com");
            Assert.False(licenseManager.IsLicenseValid);
            Assert.False(licenseManager.RegistrationPostedSuccessfully);
            // The name and email are saved to the file even though the key was not accepted.
            LicenseInformation stored = LicenseInformationRepository.GetLicenseInformationFromFile();
            Assert.Equal("Test User", stored.Name);
            Assert.Equal("user@example.com", stored.Email);
            File.Delete(LicenseInformationRepository.LicenseFilePath);
        }

        [Fact]
        public void LicenseFileWithMalformedEmailIsIgnored()
        {
            LicenseInformationRepository.SaveLicenseInformation(new LicenseInformation("ABCDEFGHIJ", "Test User", "not-an-email", "", "", "", false));
            // Reading checks the stored email, so a file with a malformed one reads back as null.
            Assert.Null(LicenseInformationRepository.GetLicenseInformationFromFile());
            File.Delete(LicenseInformationRepository.LicenseFilePath);
        }
    }
}
