/// <summary>
/// Base for database records, each exposing a string identifier.
/// </summary>
public abstract class DatabaseEntry
{
    public abstract string id { get; }
}
