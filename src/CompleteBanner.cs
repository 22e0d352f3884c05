/*
 * Shows a timed banner on the animator for two events: a cleared cave shows the localized
 * "complete" string and sleeping shows the "game saved" string. Each event fires the show trigger
 * and starts a two-second timer that fires the hide trigger. Timers are collected in one
 * CompositeDisposable, so a system RESET event cancels any pending hide, clears both triggers and
 * snaps the animator to its Hidden state.
 */
using UnityEngine;
using TMPro;
using UniRx;
using System;

public class CompleteBanner : MonoBehaviour {

    [SerializeField] private TextMeshProUGUI text;

    private Animator animator;

    private CompositeDisposable timers = new CompositeDisposable();

    /// <summary>
    /// Trigger hashes are computed once in Awake so the handlers avoid string lookups.
    /// </summary>
    private int showHash;
    private int hideHash;


    private void Awake() {
        animator = GetComponent<Animator>();
        showHash = Animator.StringToHash( "show" );
        hideHash = Animator.StringToHash( "hide" );
    }

    private void Start() {
        Game.gameStream.EventsOfType<CaveEvent>()
                       .Where(e => e.type == CaveEvent.EventType.CLEARED)
                       .Subscribe( (e) => {
                            text.text = LocalizationManager.instance.GetString( StringKey.GNR_COMPLETE );
                            animator.SetTrigger( showHash );
                            Observable.Timer( TimeSpan.FromSeconds( 2d ) ).Take( 1 ).Subscribe(( e2 ) => {
                                animator.SetTrigger( hideHash );
                            }).AddTo( timers );
                       } );

        Game.gameStream.EventsOfType<PlayerEvent>()
               .Where(e => e.type == PlayerEvent.EventType.SLEPT)
               .Subscribe((e) => {
                   text.text = LocalizationManager.instance.GetString(StringKey.GNR_GAME_SAVED);
                   animator.SetTrigger(showHash);
                   Observable.Timer(TimeSpan.FromSeconds(2d)).Take(1).Subscribe((e2) => {
                       animator.SetTrigger(hideHash);
                   }).AddTo(timers);
               });

        Game.gameStream.EventsOfType<SystemEvent>()
               .Where(e => e.type == SystemEvent.EventType.RESET)
               .Subscribe((e) => Reset());
    }

    private void Reset() {
        // Clearing disposes pending timers so a stale hide cannot fire after the reset.
        timers.Clear();
        // Resets both triggers, so one set before the reset cannot start a transition afterwards.
        animator.ResetTrigger( hideHash );
        animator.ResetTrigger( showHash );
        animator.Play( "Hidden" , -1 , 0f );
    }

}
