/// <summary>
/// The program's hidden strings. They are not decoded here: every one reads empty.
/// </summary>
internal static class Labels
{
    internal static string qc(int n)
    {
        return string.Empty;
    }
}
