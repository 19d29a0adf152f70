/*
 * Hides the photo booth control in builds whose version metadata has a "RetailDemo" key.
 */
using ZaldeLix.Versioning;

public class PhotoBoothEnabler : TouchControlEnabler
{
    protected override bool IsActive()
    {
        return !Version.Metadata.ContainsKey("RetailDemo");
    }
}
