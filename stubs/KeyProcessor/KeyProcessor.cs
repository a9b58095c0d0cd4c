// STAND-IN for the KeyProcessor licence library, which can't be had here.
// It is the licence check of the professional edition: this stand-in verifies nothing and
// accepts no key. Verify always throws, so no key, setting or test passes it.
using System;

namespace KeyProcessor
{
    public class PublicKey
    {
        readonly string key;

        public PublicKey(string key_)
        {
            key = key_;
        }
    }

    public static class RegistrationKey
    {
        public static void Verify(string key, PublicKey publicKey)
        {
            throw new InvalidOperationException("The registration key can't be verified: this build holds no licence verifier.");
        }
    }
}
