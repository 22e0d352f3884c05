using UnityEngine;
using DG.Tweening; 

public class Cutscene_LeaveFoundersIsle : MonoBehaviour
{
    /// <summary>
    /// Called at the end of the cutscene to push the Felingard entry cutscene.
    /// </summary>
    public void OnCutsceneEnd()
    {
        Game.instance.sceneManager.PushScene("Cutscene_EnterFelingard");
    }
}
