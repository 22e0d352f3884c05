/*
 * Publishes a UI_SYSTEM_PAUSE player action on the game stream when the button is pressed and then
 * released. The object hides itself in Awake, so it stays inactive until something activates it.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SettingsButton : MonoBehaviour {
    private Button button;

    void Awake() {
        button = GetComponent<Button>();
        gameObject.SetActive(false);
    }

    void Start() {
        button.OnPointerDownAsObservable().Subscribe(e => {
            button.OnPointerUpAsObservable().Take(1).Subscribe(_ => {
                Game.gameStream.Publish(new PlayerAction {
                    type = PlayerAction.ActionType.UI_SYSTEM_PAUSE
                });
            });
        });
    }
}
