/*
 * Copies two flags into the button Animator's "Equipped" and "Usable" bool parameters every frame,
 * using parameter hashes computed once in Start.
 */
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class SkillButton : MonoBehaviour {
    [SerializeField] private Button button;
    [SerializeField] private Animator buttonAnimator;
    [SerializeField] private Image icon;

    [SerializeField] private TextMeshProUGUI manaCostText;

    /// <summary>
    /// Cached hashes avoid hashing the names on each SetBool call.
    /// </summary>
    private int equippedHash, usableHash;

    private bool equipped, usable;

    void Awake() { }

    void Start() {
        equippedHash = Animator.StringToHash("Equipped");
        usableHash = Animator.StringToHash("Usable");
    }

    void Update() {
        buttonAnimator.SetBool(equippedHash, equipped);
        buttonAnimator.SetBool(usableHash, usable);
    }

    public void UpdateButton(Skill skill) { }
}
