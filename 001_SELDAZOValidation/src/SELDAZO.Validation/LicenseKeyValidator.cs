/*
 * Validates a license key against a product name and returns Valid or Invalid. The key is
 * uppercased and stripped to letters, then must be exactly 30 characters: a 15-character block, a
 * 10-character fragment section and a 5-character checksum. The checksum must equal one computed
 * over the first 25 characters with the product name plus "license". Each fragment key's pair of
 * fragment characters must also match a two-character checksum of the first block.
 */
namespace SELDAZO.Validation
{
    using System;
    using System.Text.RegularExpressions;

    using SELDAZO.Common;
    using SELDAZO.Common.Utilities;

    public class LicenseKeyValidator
    {
        public enum KeyValidationResult
        {
            Invalid,
            Valid,
            SubscriptionExpired,
        }

        /// <summary>
        /// Index 0 checks fragment characters 0–1 and index 2 checks characters 4–5; the remaining
        /// pairs are not compared.
        /// </summary>
        private static KeyFragmentKey[] publicKeyFragmentKeys = {
                                                 new KeyFragmentKey(0, "KEY_FRAGMENT_PHRASE_0"),
                                                 new KeyFragmentKey(2, "KEY_FRAGMENT_PHRASE_2"),
                                              };

        public static KeyValidationResult ValidateLicenseKey(string productName, string licenseKey)
        {
            licenseKey = FormatLicenseKeyForValidation(licenseKey);
            if (licenseKey.Length != 30)
                return KeyValidationResult.Invalid;
            var checkDigits = licenseKey.Substring(0, 15);
            var checksumDigits = licenseKey.Substring(licenseKey.Length - 5, 5);
            var fragments = licenseKey.Substring(checkDigits.Length, licenseKey.Length - checkDigits.Length - checksumDigits.Length);

            var shouldBeChecksumDigits = CheckSum.GetCheckSum5(licenseKey.Substring(0, licenseKey.Length - checksumDigits.Length), productName + "license");
            if (shouldBeChecksumDigits != checksumDigits)
                return KeyValidationResult.Invalid;

            for (var i = 0; i < publicKeyFragmentKeys.Length; i++)
            {
                // Keeps Substring in range; with a 10-character fragment section, indices up to 4
                // pass this test.
                if (publicKeyFragmentKeys[i].Index * 2 + 2 > fragments.Length)
                    return KeyValidationResult.Invalid;
                var shouldBeCheckDigits = fragments.Substring(publicKeyFragmentKeys[i].Index * 2, 2);
                var actualCheckDigits = CheckSum.GetCheckSum2(checkDigits, publicKeyFragmentKeys[i].Phrase);
                if (actualCheckDigits != shouldBeCheckDigits)
                    return KeyValidationResult.Invalid;
            }
            return KeyValidationResult.Valid;
        }

        public static string FormatLicenseKeyForValidation(string licenseKey)
        {
            licenseKey = licenseKey.ToUpper();
            // Drops everything but A–Z after uppercasing, so dashes, spaces and digits vanish:
            // "ab-c1" becomes "ABC".
            licenseKey = Regex.Replace(licenseKey, "[^A-Z]", "");
            return licenseKey;
        }
    }
}
