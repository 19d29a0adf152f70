/*
 * Declares an enum with two values, Local and Roaming.
 */
namespace ZaldeLix.Persistence{
    public enum DataLocality{
        Local,
        Roaming
    }
}
