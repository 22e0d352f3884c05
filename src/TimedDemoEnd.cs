/*
 * Plays the victory music with input off. After OnTitleAppeared, it waits five unscaled seconds,
 * resets the game and loads the Title scene, calling LateReset once loading reaches 0.9.
 */
using UniRx;
using UnityEngine;

public class TimedDemoEnd : MonoBehaviour
{
    void Start()
    {
        Game.instance.input.SetInputState(InputHandler.InputState.None);
        Game.instance.audioManager.PlayMusic(SoundEffect.VictoryMusic);
    }
    
    public void OnTitleAppeared()
    {
        UniRx.Observable.Timer(System.TimeSpan.FromSeconds(5), UniRx.Scheduler.MainThreadIgnoreTimeScale).Subscribe(e =>
        {
            Game.instance.Reset();
            Game.instance.sceneManager.ChangeScene("Title", null, f =>
            {
                if (f >= 0.9f)
                {
                    Game.instance.LateReset();
                }
            });
        });
    }
}
