using System.Linq;

// The host command lists the job tests share.
static class Script
{
    // First run: logo, language choice, prologue (skipped), title.
    public static readonly string[] ToTitle = { "wait 4", "click English", "wait 2", "press enter", "wait 3" };
    // A later run (the language remembered): logo, prologue (skipped), title.
    public static readonly string[] ToTitleAgain = { "wait 4", "press enter", "wait 3" };
    // Title -> New Game -> yes -> intro (held to skip) -> world map, the player wakes.
    public static readonly string[] NewGame = { "click New Game", "wait 1", "press yes", "wait 2", "hold enter 1.5", "wait 9" };
    // The first dialog's two lines, then the spell is given (the game saves): flamepurr in slot 1.
    public static readonly string[] ReadDialog = { "press enter", "wait 1", "press enter", "wait 1", "press enter", "wait 2" };
    // On the world map at (0, 0) with 10 mana, ready to play.
    public static readonly string[] ToWorldMap = [.. ToTitle, .. NewGame, .. ReadDialog];

    // The first quest's two rats, the message and the reward; then MainQuest_002 and MainQuest_012 up to its objectives (step 8).
    public static readonly string[] ToStep8 = { "press enter", "wait 3", "press enter", "wait 3", "press enter", "wait 1", "press enter", "wait 2",
        "press enter", "wait 3", "press enter", "wait 3", "press enter", "wait 1", "press enter", "wait 2", "press enter", "wait 1", "press enter", "wait 1", "press enter", "wait 3" };
    // From the catnap: nap, the goto, the cave (ENTER), gallery (look), item, the shrine the quest teleports to (look), messages,
    // the last save and the reward.
    public static readonly string[] StoryEnd = { "wait 1", "press interact", "wait 5", "move -0.45 1 0.95", "wait 2", "move 0.51 -0.86 2.55", "wait 1", "press interact", "wait 4",
        "look", "press enter", "wait 2", "press enter", "wait 2", "look", "press enter", "wait 3", "press enter", "wait 3", "press enter", "wait 3", "press enter", "wait 4", "look" };
    // A new game played through the data's main quests to the story's end.
    public static readonly string[] Story = [.. ToWorldMap, "move 1 0 1.5", "wait 1", "move 1 0.4 0.5", "hold attack 2", "hold attack 2", "hold attack 2",
        .. ToStep8, "move -1 -0.028 2.8", .. StoryEnd];

    // The boot overlay's frame counter, shown after the scenes' texts and before the GUI's.
    public const string Fps = "text: 16.7 ms (60 fps)\n";

    /// <summary>
    /// Joins n copies of the list in order: Repeat(2, "a", "b") gives a, b, a, b. An n of 0 gives
    /// an empty list, and a negative n throws from Enumerable.Repeat.
    /// </summary>
    public static string[] Repeat(int n, params string[] commands) => Enumerable.Repeat(commands, n).SelectMany(c => c).ToArray();
}
