/// <summary>
/// The collectibles (remembranes), in the order of their title ids. CollectibleManager indexes its
/// collected array by these values, so they run 0..n-1.
/// </summary>
public enum CollectibleType
{
    STRINGS,
    KETTLE,
    TEDDY,
    FUNERAL,
    SCHOOL,
    UKULELE,
    SPIDERS,
    DEGREE,
    JOB,
    SOLD_UKULELE,
    TO_MOM,
    BYE_TODD,
    LOVE,
    MARRIAGE,
    BABY,
}
