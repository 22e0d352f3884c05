/*
 * Colors a fixed set of sprite renderers from a small stack of tint colors. The first entry is a
 * permanent black base, and the last entry is the color shown at rest. ApplyTint and RemoveTint
 * push and pop named tints and snap every sprite to the new top color. Flash and Pulse run DOTween
 * color tweens that end on that top color or are stopped back at it.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System;
using System.Linq;

public class BodyTint {
    private SpriteRenderer[] sprites;

    /// <summary>
    /// Holds the black base plus at most three tints, and index 0 is never removed.
    /// </summary>
    private List<Color> tints = new List<Color>(4);

    public BodyTint(ref SpriteRenderer[] sprites) {
        this.sprites = sprites;

        tints.Add(Color.black);

        for(int i = 0; i < sprites.Length; i ++) {
            SpriteRenderer sprite = sprites[i];

            sprite.sharedMaterial = Game.instance.staticGameData.values.materials.enemyBodySpriteMaterial;

            sprite.color = Color.black;
        }
    }

    public void Flash(TintType tint) {
        for(int i = 0; i < sprites.Length; i ++) {
            SpriteRenderer sr = sprites[i];
            sr.color = this.tints[this.tints.Count - 1];

            // Two yoyo loops of 0.15 s go to the tint and back, about 0.3 s in all, and then the
            // top color is set again.
            sr.DOColor(GetTintColor(tint), 0.15f).SetLoops(2, LoopType.Yoyo).OnComplete(()=> {
                sr.color = this.tints[this.tints.Count - 1];
            });
        }
    }

    public void Pulse(TintType tint, float duration = 2) {
        for(int i = 0; i < sprites.Length; i ++) {
            SpriteRenderer sr = sprites[i];
            sr.color = this.tints[this.tints.Count - 1];
            sr.DOKill();
            // The loop is infinite, so it runs until StopPulse, Reset, ApplyTint or RemoveTint
            // kills the tweens.
            sr.DOBlendableColor(GetTintColor(tint), duration).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InExpo);
        }
    }

    public void StopPulse() {
        for(int i = 0; i < sprites.Length; i ++) {
            SpriteRenderer sr = sprites[i];
            sr.DOKill();
            sr.color = this.tints[this.tints.Count - 1];
        }
    }

    public void Reset() {
        tints.RemoveRange(1, tints.Count - 1);

        for(int i = 0; i < sprites.Length; i ++) {
            SpriteRenderer sr = sprites[i];
            sr.DOKill();
            sr.color = this.tints[this.tints.Count - 1];
        }
    }

    public void ApplyTint(TintType tint) {
        // Once three tints are stacked, more are dropped, but the sprites are still reset to the
        // top color.
        if (tints.Count < 4 && tint != TintType.None) {
            tints.Add(GetTintColor(tint));
        }

        for(int i = 0; i < sprites.Length; i ++) {
            SpriteRenderer sr = sprites[i];
            sr.DOKill();
            sr.color = tints[tints.Count - 1];
        }
    }

    public void RemoveTint(TintType tint) {
        if (tints.Count > 1 && tint != TintType.None) {
            // Tints are matched by color, not type, and index > 0 keeps the base. Example: [black,
            // cold, burn] with RemoveTint(Cold) leaves [black, burn], so the sprites stay
            // burn-colored.
            int index = tints.FindLastIndex(c => c == GetTintColor(tint));
            if (index > 0) {
                tints.RemoveAt(index);
            }
        }

        for(int i = 0; i < sprites.Length; i ++) {
            SpriteRenderer sr = sprites[i];
            sr.DOKill();
            sr.color = tints[tints.Count - 1];
        }
    }

    public static Color GetTintColor(TintType type) {
        GameValues.Tints tints = Game.instance.staticGameData.values.tints;

        switch(type) {
            case TintType.Hit: return tints.hitEffectTint;
            case TintType.Cold: return tints.coldEffectTint;
            case TintType.Cattrap: return tints.cattrapEffectTint;
            case TintType.Burn: return tints.burnEffectTint;
            case TintType.LowHealth: return tints.lowHealthEffectTint;
        }
        // Types without a case, None among them, map to black, the same as the base color.
        return Color.black;
    }
}
