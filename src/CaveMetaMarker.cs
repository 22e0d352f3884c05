/*
 * Picks the cave marker's sprite from two flags: a question mark until the cave is cleared, then a
 * chest mark until its chests are collected.
 */
using UnityEngine;

public class CaveMetaMarker : MetaMarker
{
    [SerializeField]
    private Sprite questionMark;

    [SerializeField]
    private Sprite chestMark;

    private bool chestsCollected = false;
    
    private bool caveCleared = false;

    public void SetChestsCollected(bool chestsCollected)
    {
        this.chestsCollected = chestsCollected;
        UpdateMarker();
    }

    public void SetCaveCleared(bool caveCleared)
    {
        this.caveCleared = caveCleared;
        UpdateMarker();
    }

    private void UpdateMarker()
    {
        if (!caveCleared)
        {
            sprite.sprite = questionMark;
        }
        else if (!chestsCollected)
        {
            sprite.sprite = chestMark;
        }
        else
        {
            // With both flags set, the sprite is cleared and a fade-out is requested through the
            // base SetActive.
            sprite.sprite = null;
            SetActive(false);
        }
    }
}
