/// <summary>
/// Keyboard layouts, numbered in declared order: Qwerty 0, Azerty 1, Dvorak 2.
/// </summary>
public enum KeyboardLayout
{
    Qwerty,
    Azerty,
    Dvorak,
}
