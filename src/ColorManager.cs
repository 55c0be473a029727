/// <summary>
/// Colours for highlighted words in messages, applied as rich-text tags.
/// </summary>
public static class ColorManager
{
    public const string blue = "#00C8FF";
    public const string green = "#3CFF6E";
    public const string red = "#FF3C3C";
    public const string purple = "#B45AFF";

    public static string ApplyColor(string text, string color)
    {
        return "<color=" + color + ">" + text + "</color>";
    }
}
