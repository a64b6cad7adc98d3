/*
 * Turns a license object into a string and back: Encrypt serializes the object to JSON with
 * Newtonsoft and passes the text to Rsa.Encrypt with the public key, and Decrypt calls Rsa.Decrypt
 * with the private key and parses the JSON back into the caller's type. IPProtectionCheckParam is
 * a plain property bag that holds a server key, an application path, the plug-in licenses and a
 * version string.
 */
using System.Collections.Generic;

namespace CommonUtilities
{
    internal class licenseEncryptor
    {
        const string _privateKey = "RSA_PRIVATE_KEY_PLACEHOLDER";
        const string _publicKey = "<RSAKeyValue><Modulus>3VcLK11GIP3Mjin6ZUKVyK3+4ieSM/YxelHTY+Xe4z6u+d76H/t2L+He1+YkF3eitaSI70fW7UjY8glsD6ksvkFeVkWEzUwuSdduDFXmfPUzXs/akK0FUMpZOvHiehcqOePZcvXesneryN5MpvfXUnuQXrhjIbqM7Dqlsp/UoXGLd+vcLfdOMputdxVNJQqJbvPr9pNWQ9R+9bWT22RsU207q+yhTUvM2NqI/VmD0n/G8+b0Qx/DZGJlBursUgzwfY/cWSyK6waSKYMvFN3Xzzz2kwOYuc48hiEPzN1s6eHcbaGkiNfoF+0yho3+RZgPCMnwrvVW2uPW7q/lYOLGJNJqnJ8uZPd+gsLqluP3gpY9VsLzyao/nulNOSvnfvvri4Iqks3UEILTlVrYOXH2P5Q+wpKSjA6CWKGnJP7tz/GHlVcNkxMlEnk7z5vqwm9NYSLJiOGWAZu5nX9Esew6PR2ROKoqa4fhku299TA0kQfJMAqmFm1CqXzmgzoTHHt/ft/09TtvgC1zf5zFe1kgPGSQEckExOloKP+SKWsV3YaMIaG0S/6NLm8Gq5uKX3HXu6YO/7bHJNcaD/ymsNf2AMUjY0vDWXXSiB+7ZeQ0Uy75yvbFPNQuJ6McSKc40Bsgn+ikdl6GshMmz+dgOkA+kMDb/Xc8HR20fMyCuFJlw4k=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public string Encrypt<T>(T licenseInfos)
        {
            string data = Newtonsoft.Json.JsonConvert.SerializeObject(licenseInfos);
            // The type parameter only affects serialization, so a string from Encrypt<X> should be
            // read back with Decrypt<X> or a type with compatible JSON properties.
            var licenseString = Rsa.Encrypt(data, _publicKey);
            return licenseString;
        }

        public T Decrypt<T>(string licenseString)
        {
            // Decryption uses the private key that pairs with the public key used by Encrypt.
            var data = Rsa.Decrypt(licenseString, _privateKey);
            var licenseInfos = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(data);
            return licenseInfos;
        }
    }

    internal class IPProtectionCheckParam
    {
        public string ServerKey { get; set; }

        public string AppPath { get; set; }

        public IEnumerable<PlugInLicense> PlugInLicense { get; set; }

        public string version { get; set; }
    }

}
