/// <summary>
/// Scene transition states numbered from uninitialized and ready through fade-out, load screen and
/// loading to fade-in.
/// </summary>
public enum SceneManagerState
{
    Uninitialized = 0,
    Ready = 1,
    FadingOut = 2,
    LoadScreen = 3,
    Loading = 4,
    FadingIn = 5,
}
