/// <summary>
/// Text role of header or body, with Header as the zero default.
/// </summary>
public enum TextType
{
    Header = 0,
    Body = 1,
}
