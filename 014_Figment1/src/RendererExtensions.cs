/*
 * Switches the enabled flag of each renderer in an array, either all to one value or per index
 * from a byte of packed booleans, and reads the flags back into such a byte. Null arrays and null
 * entries are skipped.
 */
using UnityEngine;
using ZaldeLix.State;

public static class RendererExtensions
{
    public static bool SetEnabled(this Renderer[] renderer, bool enabled)
    {
        if (renderer != null)
        {
            for (var i = 0; i < renderer.Length; i++)
            {
                var r = renderer[i];
                if (r != null)
                {
                    r.enabled = enabled;
                }
            }
        }

        return false;
    }
    
    public static byte SetEnabled(this Renderer[] renderer, byte pack)
    {
        if (renderer != null)
        {
            for (var i = 0; i < renderer.Length; i++)
            {
                var r = renderer[i];
                if (r != null)
                {
                    // Renderer i takes bit i of pack, the same slot GetEnabled writes, so the two
                    // round-trip for matching arrays.
                    r.enabled = BooleanPacker.Get(pack, i);
                }
            }
        }

        return pack;
    }

    public static byte GetEnabled(this Renderer[] renderer)
    {
        var pack = (byte) 0;
        if (renderer != null)
        {
            for (var i = 0; i < renderer.Length; i++)
            {
                var r = renderer[i];
                if (r != null)
                {
                    pack = BooleanPacker.Set(pack, i, r.enabled);
                }
            }
        }

        return pack;
    }
}
