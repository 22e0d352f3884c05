using UnityEngine;

/// <summary>
/// Quest rewards are granted by QuestManager on QUEST_COMPLETE, not in this class.
/// </summary>
public class RewardManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        var stream = Game.gameStream;
    }
}
