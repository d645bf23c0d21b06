/*
 * Checks four small helpers on their own: license activation and verification, which fail here
 * with fixed messages; recognising preserved-domain accounts by the part after the at sign;
 * reversible password protection that yields empty results for bad input; and removing every
 * matching item from an ObservableCollection.
 */
using System.Collections.ObjectModel;
using Xunit;

namespace HelloDoor.Tests
{
    public class LicenseAndAccountTests
    {
        [Fact]
        public void LicenseIsNeitherVerifiedNorActivatedNorDoesItGiveCustomFields()
        {
            // Verifying before any activation attempt already gives false.
            var unverified = LicenseManager.verifyActivation("HelloDoor", "product-id", "product.dat");
            // A made-up key is refused, and verification afterwards still fails with its own
            // message.
            var activation = LicenseManager.activateProductKey("SOME-LICENCE-KEY", "product.dat", "product-id");
            var verified = LicenseManager.verifyActivation("HelloDoor", "product-id", "product.dat");
            var customField = LicenseManager.GetCustomFieldValue("edition");

            Assert.False(unverified.Item1);
            Assert.False(activation.Item1);
            Assert.StartsWith("Error activating new license", activation.Item2);
            Assert.False(verified.Item1);
            Assert.StartsWith("Product is not activated!", verified.Item2);
            Assert.False(customField.Item1);
            Assert.StartsWith("Could not get metadata: edition", customField.Item2);
        }

        [Fact]
        public void PreservedDomainsAreRecognisedAfterTheAtSignInAnyCase()
        {
            Assert.True(PreserveDomainAccount.isPreservedDomainAccount("door@DRASANOR.de"));
            Assert.False(PreserveDomainAccount.isPreservedDomainAccount("door@example.com"));
            // The domain alone, with no at sign before it, does not count.
            Assert.False(PreserveDomainAccount.isPreservedDomainAccount("drasanor.de"));
        }

        [Fact]
        public void PasswordProtectionRoundTripsForTheCurrentUserAndFailsSoftly()
        {
            string protectedPassword = encryptPassword.EncryptString(encryptPassword.ToSecureString("p@ss word"));

            Assert.NotEqual("p@ss word", protectedPassword);
            Assert.Equal("p@ss word", encryptPassword.DecryptToString(protectedPassword));
            Assert.Equal("p@ss word", encryptPassword.ToInsecureString(encryptPassword.DecryptToSecureString(protectedPassword)));
            // Input that is not Base64 gives an empty result instead of an exception, and
            // ciphertext with its first four characters cut off does not give back the password.
            Assert.Equal(0, encryptPassword.DecryptToSecureString("not base64!").Length);
            Assert.Equal(string.Empty, encryptPassword.DecryptToString("not base64!"));
            Assert.NotEqual("p@ss word", encryptPassword.DecryptToString(protectedPassword.Substring(4)));
        }

        [Fact]
        public void RemoveAllRemovesEveryMatchingItemIncludingNeighbours()
        {
            // The even values sit in adjacent pairs (2,4 and 6,8), so each must still go right
            // after its neighbour was removed.
            var numbers = new ObservableCollection<int> { 1, 2, 4, 5, 6, 8, 9 };

            numbers.RemoveAll(n => n % 2 == 0);

            Assert.Equal(new[] { 1, 5, 9 }, numbers);
        }
    }
}
