/*
 * Keeps the cloud renderers under this object and ticks only those in the active list each frame.
 * Awake collects every child CloudRenderer, including inactive ones, and passes this manager to
 * each. Clouds join and leave the per-frame list through RegisterUpdate and UnregisterUpdate. When
 * an overworld scene first activates, and after each teleport that follows a scene exit, the
 * active list is cleared and all clouds are re-added to the world grid.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;


public class CloudManager : MonoBehaviour
{
	#pragma warning disable 0649, 0169

    /// <summary>
    /// Clouds advanced each frame; although serialized, the list is cleared before the clouds are
    /// re-added to the grid.
    /// </summary>
    [SerializeField]
    private List<CloudRenderer> activeClouds = new List<CloudRenderer>();
    
    public float moveDistance;
    public float moveDuration;
    public float minOpacity;
    public float maxOpacity;
    public float nearYOffset;
    public float farYOffset;

    public float minCooldown;
    public float maxCooldown;
    public float tFade;

    #pragma warning restore 0169, 0649
    private CloudRenderer[] clouds;

    private void Awake()
    {
        clouds = GetComponentsInChildren<CloudRenderer>();
        for (int i = 0, length = clouds.Length; i < length; i++)
        {
            clouds[i].Init(this);
        }
    }

    private void Start()
    {
        Game.gameStream.EventsOfType<SystemEvent>()
            .Where(e => e.type == SystemEvent.EventType.SCENE_ACTIVATED)
            .Where(e => Game.instance.sceneManager.currentScene.type == SceneType.Overworld)
            .Take(1)
            .Subscribe(e => {
                activeClouds.Clear();
                for (int i = 0, length = clouds.Length; i < length; i++)
                {
                    Game.instance.gameData.world.grid.AddElement(clouds[i]);
                }
            }).AddTo(this);

        // Each scene exit arms a one-shot wait for the next teleport; AddTo ties these
        // subscriptions to this object's lifetime.
        Game.gameStream.EventsOfType<SceneEvent>()
            .Where(e => e.type == SceneEvent.EventType.Exited)
            .Subscribe(e =>
            {
                Game.gameStream.EventsOfType<PlayerEvent>()
                    .Where(e2 => e2.type == PlayerEvent.EventType.TELEPORTED)
                    .Take(1)
                    .Subscribe(e2 =>
                    {
                        activeClouds.Clear();
                        for (int i = 0, length = clouds.Length; i < length; i++)
                        {
                            Game.instance.gameData.world.grid.AddElement(clouds[i]);
                        }
                    }).AddTo(this);
                
            }).AddTo(this);
    }

    void Update()
    {
        var dt = Time.deltaTime;
        // Only registered clouds are advanced, each by the frame's delta time.
        for (int i = 0, length = activeClouds.Count; i < length; i++)
        {
            activeClouds[i].UpdateCloud(dt);
        }
    }

    public void RegisterUpdate(CloudRenderer cloud)
    {
        // Adding the same cloud twice lists it twice, so it would be updated twice per frame.
        activeClouds.Add(cloud);
    }

    /// <summary>
    /// List.Remove drops only the first match, and does nothing if the cloud isn't listed.
    /// </summary>
    public void UnregisterUpdate(CloudRenderer cloud)
    {
        activeClouds.Remove(cloud);
    }
}
