/*
 * Identifies one piece of button art by device style and control type. Equality treats the
 * PlayStation styles as one family, and the Xbox styles plus the Apple MFi Xbox style as another.
 * GetHashCode groups the styles the same way, so the struct works as a dictionary key consistent
 * with Equals.
 */
using System;
using InControl;

[Serializable]
public struct DeviceControlMapping : IEquatable<DeviceControlMapping> {
    public InputDeviceStyle style;
    public InputControlType type;

    public DeviceControlMapping(InputDeviceStyle style, InputControlType type) {
        this.style = style;
        this.type = type;
    }

    /// <summary>
    /// The types must match exactly, while the styles need only share a family; for example,
    /// (Xbox360, X) equals (AppleMFiXboxOne, X).
    /// </summary>
    public bool Equals(DeviceControlMapping other) {
        return type == other.type && EquivalentStyles(style, other.style);
    }

    /// <summary>
    /// Styles that Equals treats as one family get one shared value, so equal mappings always hash
    /// equally. Other styles use their own enum value, and any overlap with the shared values is
    /// only a collision that Equals resolves.
    /// </summary>
    public override int GetHashCode() {
        int styleEquivalency;
        switch(style) {
            case InputDeviceStyle.PlayStation2:
            case InputDeviceStyle.PlayStation3:
            case InputDeviceStyle.PlayStation4: {
                styleEquivalency = 5;
                break;
            };
            case InputDeviceStyle.Xbox360:
            case InputDeviceStyle.XboxOne: {
                styleEquivalency = 2;
                break;
            };
            case InputDeviceStyle.AppleMFiXboxOne: {
                styleEquivalency = 2;
                break;
            };
            default: {
                styleEquivalency = (int)style;
                break;
            }
        }

        int typeValue = (int)type;
        // The style sits in the high 16 bits and the type in the low 16 bits. For example, an
        // Xbox-family style with a type value of 3 hashes to 2 × 65536 + 3 = 131075.
        return (styleEquivalency << 16) | typeValue;  //No way we can have more/less than 16/16 since type fits in a short and style isn't possibly going any higher. At worst we lose style detail on the most significant bits which is doable without worrying.
    }

    /// <summary>
    /// Any one family check is enough; the MFi check also covers plain Xbox pairs.
    /// </summary>
    private bool EquivalentStyles(InputDeviceStyle a, InputDeviceStyle? b) {
        return 
            a == b ||
            BothXbox(a, b) ||
            BothPlaystation(a, b) ||
            AppleMFIEquivalent(a, b)
        ;
    }

    private bool BothXbox(InputDeviceStyle a, InputDeviceStyle? b) {
        if(
            (a == InputDeviceStyle.Xbox360 || a == InputDeviceStyle.XboxOne) &&
            b != null &&
            (b == InputDeviceStyle.Xbox360 || b == InputDeviceStyle.XboxOne)
        ) {
            return true;
        }

        return false;
    }

    private bool BothPlaystation(InputDeviceStyle a, InputDeviceStyle? b) {

        if(
            (a == InputDeviceStyle.PlayStation2 || a == InputDeviceStyle.PlayStation3 || a == InputDeviceStyle.PlayStation4) &&
            b != null &&
            (b == InputDeviceStyle.PlayStation2 || b == InputDeviceStyle.PlayStation3 || b == InputDeviceStyle.PlayStation4)
        ) { 
            return true;
        }

        return false;
    }

    private bool AppleMFIEquivalent(InputDeviceStyle a, InputDeviceStyle? b) {

        //Xbox/Apple MFi Xbox
        if((a == InputDeviceStyle.Xbox360 || a == InputDeviceStyle.XboxOne || a == InputDeviceStyle.AppleMFiXboxOne)) {
            if(b != null && (b == InputDeviceStyle.Xbox360 || b == InputDeviceStyle.XboxOne || b == InputDeviceStyle.AppleMFiXboxOne)) {
                return true;
            }
        }

        return false;
    }
}
