/*
 * Ends the cutscene by changing to the main world map scene, with null as the colour argument.
 */
using UnityEngine;

public class Cutscene_EnterFelingard : MonoBehaviour
{
    public void OnCutsceneEnd()
    {
        Game.instance.sceneManager.ChangeScene(GardaroConstants.MainWorldMap, null);
    }
}
