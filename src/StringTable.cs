// Stand-in for the hidden-string table that the classes from the other version call. It decodes
// nothing: el returns the id's own digits, so every call keeps its place and no text is revealed.
using System.Globalization;

internal static class StringTable
{
    internal static string el(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
