/// <summary>
/// String names for cat and dragon enemies, plus a non-boss dragon id.
/// </summary>
public static class EnemyType {
    public static string Cat = "Cat";
    public static string Dragon = "Dragon";
    public static string NonBossDragonId = "nonboss";
}
