/// <summary>
/// Ordinal prefix test that gives false, not an exception, when either string is null.
/// </summary>
public static class StringUtils
{
    public static bool StartsWith(string s, string prefix)
    {
        return s != null && prefix != null && s.StartsWith(prefix, System.StringComparison.Ordinal);
    }
}
