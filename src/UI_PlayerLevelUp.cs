/*
 * Pops up the new level number above the player on level-up and hides it after 3 seconds through
 * animator triggers. It follows the player's position while active. A system reset cancels pending
 * hides and snaps the animator to Hidden.
 */
using System;

using UnityEngine;
using TMPro;
using UniRx;

public class UI_PlayerLevelUp : MonoBehaviour {
	public TextMeshPro levelText;

	Animator animator;
	int showHash;
	int hideHash;

	CompositeDisposable timers = new CompositeDisposable ();
	
	void Awake () {
		animator = GetComponent<Animator> ();
		showHash = Animator.StringToHash ( "show" );
		hideHash = Animator.StringToHash ( "hide" );
	}

	void Start () {
		// Updates only while active, so the position isn't refreshed while hidden until the player
		// moves again.
		Game.instance.gameData.player.worldmap.position.Where ( v => gameObject.activeInHierarchy ).Subscribe ( v => {
			transform.position = v;
		});

		Game.gameStream.EventsOfType<PlayerEvent>().Where( e => e.type == PlayerEvent.EventType.LEVELED_UP ).Subscribe( e => {
				// 텍스트 업데이트
				levelText.text = e.levelUpInfo.newLevel.ToString();
				animator.SetTrigger( showHash );
				// The timer is added to timers so that Reset can cancel a pending hide.
				Observable.Timer ( System.TimeSpan.FromSeconds ( 3f ) ).Take( 1 ).Subscribe ( e2 => {
					animator.SetTrigger ( hideHash );
				}).AddTo( timers );
			});

		Game.gameStream.EventsOfType<SystemEvent>().Where( e => e.type == SystemEvent.EventType.RESET ).Subscribe( e => {
				Reset();
			});
	}

	void Reset () {
		// Disposes pending timers so that no hide trigger fires after the reset.
		timers.Clear();

		animator.ResetTrigger (showHash);
		animator.ResetTrigger (hideHash);
		// Layer -1 with normalized time 0 jumps straight to the start of the Hidden state.
		animator.Play("Hidden", -1, 0f);
	}
}
