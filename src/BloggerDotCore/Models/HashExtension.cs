/*
 * Extension methods that let any value call SecurityUtilities hashing and hash checks directly,
 * passing the value through unchanged.
 */
using PelvoNia.Extension;

namespace PelvoNia.BloggerDotCore {
    public static class HashExtension {
        public static string HashValue<T>(this T value) => SecurityUtilities.HashValue(value);
        public static bool VerifyHash<T>(this T value, string securityStamp) => SecurityUtilities.VerifyHash(value, securityStamp);
    }
}
