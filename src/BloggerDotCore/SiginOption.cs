/*
 * The possible login outcomes, which IAccountService.Login reports through its out parameter.
 */
namespace PelvoNia.BloggerDotCore
{
    public enum SiginOption
    {
        Failed,
        LockedOut,
        NotAllowed,
        Success,
        TwoFactorRequired
    }
}
