// The start: does Unity's part for the game's scripts (see README.md).
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
