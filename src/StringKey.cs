// Localisation keys used in code; each value is the string's id in the localisation CSV.
public static class StringKey
{
    /// <summary>
    /// Title.NormalNewGame uses this as the title of the new-game confirmation shown while the Mew
    /// game is locked.
    /// </summary>
    public const string TITLESCENE_01 = "TITLESCENE_01";
    /// <summary>
    /// Every value here matches its constant's name letter for letter; the string, not the
    /// constant's name, is what is looked up.
    /// </summary>
    public const string GNR_COMPLETE = "GNR_COMPLETE";
    /// <summary>
    /// The message of that same new-game confirmation.
    /// </summary>
    public const string GNR_CONFIRMATION = "GNR_CONFIRMATION";
    public const string GNR_DMG = "GNR_DMG";
    public const string GNR_EQUIP_SKILL_HINT = "GNR_EQUIP_SKILL_HINT";
    public const string GNR_GAME_OVER = "GNR_GAME_OVER";
    public const string GNR_GAME_SAVED = "GNR_GAME_SAVED";
    public const string GNR_HP = "GNR_HP";
    public const string GNR_LEVEL_FORMAT = "GNR_LEVEL_FORMAT";
    public const string GNR_MAX = "GNR_MAX";
    public const string GNR_NO_MANA = "GNR_NO_MANA";
    public const string MEW_MAINMENU_NOTICE = "MEW_MAINMENU_NOTICE";
    public const string MEW_NO_REWARDS = "MEW_NO_REWARDS";
    public const string MEW_PANEL_TITLE = "MEW_PANEL_TITLE";
    public const string MEW_TITLE = "MEW_TITLE";
    public const string MEW_UNLOCKED = "MEW_UNLOCKED";
    public const string QST_ABANDON_QUEST = "QST_ABANDON_QUEST";
    public const string QST_ABANDON_QUEST_NOTICE = "QST_ABANDON_QUEST_NOTICE";
    public const string QST_ACCEPT_QUEST_CONFIRMATION = "QST_ACCEPT_QUEST_CONFIRMATION";
    public const string QST_GOLD_CHEST_NOT_UNLOCKED = "QST_GOLD_CHEST_NOT_UNLOCKED";
    public const string QST_LEVEL_LABEL = "QST_LEVEL_LABEL";
    public const string QST_QUESTS_COMPLETED = "QST_QUESTS_COMPLETED";
    public const string QST_QUESTS_COMPLETED_NOTICE = "QST_QUESTS_COMPLETED_NOTICE";
    public const string QST_REWARD_LABEL = "QST_REWARD_LABEL";
    public const string QST_SIDE_QUEST_WARNING = "QST_SIDE_QUEST_WARNING";
    public const string SCN_CAVE_SUBTEXT = "SCN_CAVE_SUBTEXT";
    public const string SCN_KITCAT_SUBTEXT = "SCN_KITCAT_SUBTEXT";
    public const string SCN_TEMPLE_SUBTEXT = "SCN_TEMPLE_SUBTEXT";
    public const string SHOP_BUY_CHEST_CONFIRMATION = "SHOP_BUY_CHEST_CONFIRMATION";
    public const string SHOP_COST_CONFIRMATION_FORMAT = "SHOP_COST_CONFIRMATION_FORMAT";
    public const string SHOP_LEARN_SKILL_CONFIRMATION = "SHOP_LEARN_SKILL_CONFIRMATION";
    public const string SHOP_LEARN_SKILL_FORMAT = "SHOP_LEARN_SKILL_FORMAT";
    public const string SHOP_NOT_ENOUGH_GOLD = "SHOP_NOT_ENOUGH_GOLD";
    public const string SHOP_OPEN_CHEST_FORMAT = "SHOP_OPEN_CHEST_FORMAT";
    public const string SHOP_UPGRADE_SKILL_CONFIRMATION = "SHOP_UPGRADE_SKILL_CONFIRMATION";
    public const string SHOP_UPGRADE_SKILL_FORMAT = "SHOP_UPGRADE_SKILL_FORMAT";
}
