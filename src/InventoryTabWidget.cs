using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class InventoryTabWidget : MonoBehaviour
{
	CanvasGroup cg;
	Button button;
	bool _selected = false;

    public bool selected
    {
        get { return _selected; }
        set
        {
            _selected = value;
            // Assigning the property is what repaints the tab, so selection and visuals stay in
            // step.
            SetState(_selected);
        }
    }

	protected virtual void Awake ()
	{
		cg = GetComponent<CanvasGroup>();
		button = GetComponent<Button>();
		button.image.material = Game.instance.staticGameData.values.materials.enemyBodySpriteMaterial;
	}

	protected virtual void Start ()
	{		
		// AddTo(this) ties each subscription's lifetime to this component.
		button.OnPointerEnterAsObservable().Subscribe(e => {			
			button.image.color = Game.instance.staticGameData.values.tints.buttonHighlightTint;
		}).AddTo(this);

		button.OnPointerExitAsObservable().Subscribe(e => {			
			// Leaving the pointer undoes the hover tint by reapplying the current selection look.
			SetState(selected);
		}).AddTo(this);

		button.OnPointerDownAsObservable().Subscribe(e => {
			// Pressing shrinks the button to 90% in x and y; release restores full scale.
			button.gameObject.transform.localScale = new Vector3(.9f, .9f, 1);
		}).AddTo(this);

		button.OnPointerUpAsObservable().Subscribe(e => {
			button.gameObject.transform.localScale = Vector3.one;
		}).AddTo(this);
	}

	void SetState (bool selected)
	{
		// Selected tabs get the selected tint at full opacity; unselected ones get black at 0.55
		// alpha.
		button.image.color = _selected ? Game.instance.staticGameData.values.tints.tabSelectedTint : Color.black;
		cg.alpha = selected ? 1 : .55f;
	}
}
