/*
 * Reserved short identifiers; Error equals short.MinValue, -32768.
 */
namespace ZaldeLix.Identifiable
{
    public enum Identifier : short
    {
        Ignore = -1,
        None = 0,
        Error = -32768,
        AudioManager = -100,
    }
}
