/*
 * Pages through the player's equipped skills three orbs at a time. A left or right swipe inside a
 * centre strip of the design-time screen moves the page index. It then fills the other page's orbs
 * with that page's skills and rotates this object half a turn so the pages trade places. Start
 * binds the first page and registers the recognizer; OnDestroy removes it.
 */
using DG.Tweening;
using Prime31.TouchKit;
using UnityEngine;

public class SkillOrbController : MonoBehaviour {
    private TKRect touchRect;
    private TKSwipeRecognizer recognizer;
    private int pageIndex;

    [SerializeField] private GameObject pageOne;
    [SerializeField] private GameObject pageTwo;

    private const int MAX_ORBS_PER_PAGE = 3;

    void Awake() {
        var s = TouchKit.instance.designTimeResolution;
        var w = s.x * 0.33f;
        var h = s.y * 0.2f;
        // The strip is 0.33 of the width, centred, and a fifth of the height tall from y 0: at
        // 1080x1920 it starts at x 361.8, 356.4 wide and 384 high.
        touchRect = new TKRect(s.x * 0.5f - (w * 0.5f), 0f, w, h);
        recognizer = new TKSwipeRecognizer(TKSwipeDirection.Left | TKSwipeDirection.Right);
    }

    // Start is called before the first frame update
    void Start() {
        var skills = Game.instance.gameData.player.skills.equipped;

        recognizer.boundaryFrame = touchRect;
        recognizer.gestureRecognizedEvent += obj => {
            int direction = obj.completedSwipeDirection == TKSwipeDirection.Left ? 1 : -1;
            // A left swipe advances and a right one goes back; the last page is (count-1)/3, so 7
            // skills allow pages 0 to 2, and 0 skills give page 0.
            var nidx = Mathf.Clamp(pageIndex + direction, 0, (skills.Count - 1) / MAX_ORBS_PER_PAGE);
            if (nidx != pageIndex) {
                pageIndex = nidx;
                SwapPages(direction);
            }

            Debug.Log("swipe recognized, direction = " + direction);
        };
        TouchKit.addGestureRecognizer(recognizer);

        // Set initial skill orb bindings.

        var orbs = pageOne.GetComponentsInChildren<SkillOrb>();
        for (int i = 0; i < MAX_ORBS_PER_PAGE; ++i) {
            int index = pageIndex * MAX_ORBS_PER_PAGE + i;
            if (index < skills.Count)
                orbs[i].UpdateButton(skills[index]);
            else
                orbs[i].UpdateButton(null);
        }
    }

    void OnDestroy() {
        TouchKit.removeGestureRecognizer(recognizer);
    }

    void SwapPages(int direction) {
        var skills = Game.instance.gameData.player.skills.equipped;

        // Inactive orbs are included because UpdateButton(null) deactivates an orb, and a later
        // binding must still reach it.
        var orbs = pageTwo.GetComponentsInChildren<SkillOrb>(true);

        for (int i = 0; i < MAX_ORBS_PER_PAGE; ++i) {
            int index = pageIndex * MAX_ORBS_PER_PAGE + i;
            if (index < skills.Count)
                orbs[i].UpdateButton(skills[index]);
            else
                orbs[i].UpdateButton(null);
        }

        transform.DORotate(new Vector3(0f, 0f, 180f * direction), 0.5f)
                 .SetRelative(true)
                 .SetEase(Ease.OutCubic);

        // After the swap, pageOne is the page being shown, so the next swipe fills the other one.
        var tmp = pageOne;
        pageOne = pageTwo;
        pageTwo = tmp;
    }
}
