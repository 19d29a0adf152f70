/*
 * Platform presence states; INGAME is the only member and is 0.
 */
namespace ZaldeLix.Platforms
{
    public enum PresenceT
    {
        INGAME = 0,
    }
}
