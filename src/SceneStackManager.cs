/*
 * Keeps a stack of additively loaded Unity scenes and moves between them behind a full-screen mask
 * fade. Awake reads scene definitions from an XML resource and pushes the scene already open.
 * Change replaces the whole stack; Push loads a scene on top and hides the one below; Pop unloads
 * the top and reveals the scene beneath. Each move is a coroutine. It fades the mask in over half
 * a second, does the scene work, activates the new top scene and calls onReady, then fades out and
 * clears IsInTransition.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneStackManager : MonoBehaviour
{
	[XmlRoot("SceneDefinitions")]
	public class SceneDefinitions
	{
		[XmlArrayItem("scene")]
		public SceneStackManager.SceneDefinition[] scenes;
	}

	[Serializable]
	public class SceneDefinition
	{
		[XmlAttribute("id")]
		public string filename;

		public LocalizedString name;

		public SceneType type;

		public int level;
	}

	[SerializeField]
	private SceneTransition effect;

	/// <summary>
	/// Mirrors the mask value set by the tweens; the coroutines poll it to learn when the fade-in
	/// has reached 1.
	/// </summary>
	private float transition;

	/// <summary>
	/// The running move coroutine; each public Change, Push or Pop stops it before starting a new
	/// one, so Awake must have run first to set it.
	/// </summary>
	private Coroutine coroutine;

	/// <summary>
	/// The top is the active scene; scenes below it stay loaded with their root objects disabled.
	/// </summary>
	private Stack<Scene> sceneStack = new Stack<Scene>();

	private Dictionary<string, SceneStackManager.SceneDefinition> sceneDefinitions = new Dictionary<string, SceneStackManager.SceneDefinition>();

	/// <summary>
	/// Raised by DeactivateScene before the outgoing scene's root objects are disabled.
	/// </summary>
	public event Action BeforeSceneDeactivate;

	public bool IsInTransition
	{
		get;
		private set;
	}

	public SceneStackManager.SceneDefinition currentScene
	{
		get
		{
			// Stack.Peek throws when the stack is empty.
			Scene scene = this.sceneStack.Peek();
			return this.GetSceneInfo(scene.name);
		}
	}

	private void Awake()
	{
		TextAsset textAsset = Resources.Load<TextAsset>("Database/Scenes");
		string text = textAsset.text;
		SceneStackManager.SceneDefinitions sceneDefinitions = XMLUtils.LoadFromText<SceneStackManager.SceneDefinitions>(text);
		foreach (SceneStackManager.SceneDefinition sceneDefinition in sceneDefinitions.scenes)
		{
			// Keyed by the XML id attribute; Dictionary.Add throws on a duplicate id.
			this.sceneDefinitions.Add(sceneDefinition.filename, sceneDefinition);
		}
		Scene activeScene = SceneManager.GetActiveScene();
		this.sceneStack.Push(activeScene);
		this.coroutine = base.StartCoroutine(this.SetActive(activeScene));
		this.effect.enabled = false;
	}

	private IEnumerator SetActive(Scene newScene)
	{
		// Waits frame by frame until the scene reports loaded before making it active and enabling
		// its roots.
		while (!newScene.isLoaded)
		{
			yield return null;
		}
		SceneManager.SetActiveScene(newScene);
		this.ActivateScene(newScene);
		yield break;
	}

	public SceneStackManager.SceneDefinition GetSceneInfo(string name)
	{
		SceneStackManager.SceneDefinition result;
		if (this.sceneDefinitions.TryGetValue(name, out result))
		{
			return result;
		}
		// Scenes missing from the XML get a type from their name prefix, checked in this order,
		// with Overworld as the fallback; such results have no filename, name or level. E.g.
		// "Cave_03" yields Cave.
		if (name.StartsWith("Subscene"))
		{
			return new SceneStackManager.SceneDefinition
			{
				type = SceneType.Subscene
			};
		}
		if (name.StartsWith("Cave"))
		{
			return new SceneStackManager.SceneDefinition
			{
				type = SceneType.Cave
			};
		}
		if (name.StartsWith("Cutscene"))
		{
			return new SceneStackManager.SceneDefinition
			{
				type = SceneType.Cutscene
			};
		}
		if (name.StartsWith("Dungeon"))
		{
			return new SceneStackManager.SceneDefinition
			{
				type = SceneType.Dungeon
			};
		}
		return new SceneStackManager.SceneDefinition
		{
			type = SceneType.Overworld
		};
	}

	public void ChangeScene(string name, Color transitionColor, Action onReady = null, Action<float> onProgress = null)
	{
		base.StopCoroutine(this.coroutine);
		this.coroutine = base.StartCoroutine(this._ChangeScene(name, onReady, onProgress, transitionColor));
	}

	public void PushScene(string name, Color transitionColor, Action onReady = null, Action<float> onProgress = null)
	{
		base.StopCoroutine(this.coroutine);
		this.coroutine = base.StartCoroutine(this._PushScene(name, onReady, onProgress, transitionColor));
	}

	public void PopScene(Color transitionColor, Action onReady = null, Action<float> onProgress = null)
	{
		base.StopCoroutine(this.coroutine);
		this.coroutine = base.StartCoroutine(this._PopScene(onReady, onProgress, transitionColor));
	}

	public void ChangeScene(string name, Action onReady = null, Action<float> onProgress = null)
	{
		base.StopCoroutine(this.coroutine);
		this.coroutine = base.StartCoroutine(this._ChangeScene(name, onReady, onProgress, Color.black));
	}

	public void PushScene(string name, Action onReady = null, Action<float> onProgress = null)
	{
		base.StopCoroutine(this.coroutine);
		this.coroutine = base.StartCoroutine(this._PushScene(name, onReady, onProgress, Color.black));
	}

	public void PopScene(Action onReady = null, Action<float> onProgress = null)
	{
		base.StopCoroutine(this.coroutine);
		this.coroutine = base.StartCoroutine(this._PopScene(onReady, onProgress, Color.black));
	}

	private IEnumerator _ChangeScene(string name, Action onReady, Action<float> onProgress, Color transitionColor)
	{
		this.IsInTransition = true;
		this.effect.enabled = true;
		this.effect.maskColor = transitionColor;
		float maskValue = 0f;
		this.effect.maskValue = maskValue;
		this.transition = maskValue;
		float tempValue = 0f;
		// Fades in from 0 to 1 over 0.5 s; SetUpdate(true) runs the tween on unscaled time, so it
		// still advances while timeScale is 0.
		DOTween.To(delegate (float f)
		{
			this.transition = (this.effect.maskValue = f);
		}, tempValue, 1f, 0.5f).SetUpdate(true);
		while (this.transition < 1f)
		{
			yield return null;
		}
		GC.Collect();
		// The current scene is hidden before the new one loads; it and every other stacked scene
		// are unloaded once loading finishes.
		this.DeactivateScene(this.sceneStack.Peek());
		AsyncOperation ao = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
		// With activation held back, Unity stops progress at 0.9; the first loop reports progress
		// up to that point, then activation is allowed and the second loop reports until done.
		ao.allowSceneActivation = false;
		while (ao.progress < 0.9f)
		{
			if (onProgress != null)
			{
				onProgress(ao.progress);
			}
			yield return null;
		}
		ao.allowSceneActivation = true;
		while (!ao.isDone)
		{
			if (onProgress != null)
			{
				onProgress(ao.progress);
			}
			yield return null;
		}
		// The new scene is not pushed yet, so this loop empties the stack of old scenes only.
		while (this.sceneStack.Count > 0)
		{
			Scene scene = this.sceneStack.Pop();
			SceneManager.UnloadSceneAsync(scene);
		}
		Scene newScene = SceneManager.GetSceneByName(name);
		this.sceneStack.Push(newScene);
		// Waits for SetActive, so onReady runs after the new scene is active and its roots are
		// enabled.
		yield return base.StartCoroutine(this.SetActive(newScene));
		if (onReady != null)
		{
			onReady();
		}
		// Fades out from 1 to 0; only its completion disables the mask and clears IsInTransition,
		// so IsInTransition stays true for half a second after onReady.
		maskValue = 1f;
		this.effect.maskValue = maskValue;
		this.transition = maskValue;
		maskValue = 1f;
		DOTween.To(delegate (float f)
		{
			this.transition = (this.effect.maskValue = f);
		}, maskValue, 0f, 0.5f).OnComplete(delegate
		{
			this.effect.enabled = false;
			this.IsInTransition = false;
		}).SetUpdate(true);
		yield break;
	}

	private IEnumerator _PushScene(string name, Action onReady, Action<float> onProgress, Color transitionColor)
	{
		this.IsInTransition = true;
		this.effect.enabled = true;
		this.effect.maskColor = transitionColor;
		float maskValue = 0f;
		this.effect.maskValue = maskValue;
		this.transition = maskValue;
		float tempValue = 0f;
		DOTween.To(delegate (float f)
		{
			this.transition = (this.effect.maskValue = f);
		}, tempValue, 1f, 0.5f).OnStart(delegate
		{
			// Published from OnStart, when the tween begins playing, rather than at once.
			Game.gameStream.Publish(new SceneEvent
			{
				type = SceneEvent.EventType.TransitionStarted
			});
		}).SetUpdate(true);
		while (this.transition < 1f)
		{
			yield return null;
		}
		GC.Collect();
		AsyncOperation ao = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
		ao.allowSceneActivation = false;
		while (ao.progress < 0.9f)
		{
			if (onProgress != null)
			{
				onProgress(ao.progress);
			}
			yield return null;
		}
		ao.allowSceneActivation = true;
		while (!ao.isDone)
		{
			if (onProgress != null)
			{
				onProgress(ao.progress);
			}
			yield return null;
		}
		// Unlike ChangeScene, the old scene is hidden only after the new one has loaded, and it
		// stays loaded beneath it.
		Scene oldScene = this.sceneStack.Peek();
		this.DeactivateScene(oldScene);
		Scene newScene = SceneManager.GetSceneByName(name);
		this.sceneStack.Push(newScene);
		yield return base.StartCoroutine(this.SetActive(newScene));
		// Push publishes Entered and Pop publishes Exited; ChangeScene publishes no SceneEvent.
		Game.gameStream.Publish(new SceneEvent
		{
			type = SceneEvent.EventType.Entered
		});
		if (onReady != null)
		{
			onReady();
		}
		maskValue = 1f;
		this.effect.maskValue = maskValue;
		this.transition = maskValue;
		maskValue = 1f;
		DOTween.To(delegate (float f)
		{
			this.transition = (this.effect.maskValue = f);
		}, maskValue, 0f, 0.5f).OnComplete(delegate
		{
			this.effect.enabled = false;
			this.IsInTransition = false;
			Game.gameStream.Publish(new SceneEvent
			{
				type = SceneEvent.EventType.TransitionCompleted
			});
		}).SetUpdate(true);
		yield break;
	}

	private IEnumerator _PopScene(Action onReady, Action<float> onProgress, Color transitionColor)
	{
		this.IsInTransition = true;
		this.effect.enabled = true;
		this.effect.maskColor = transitionColor;
		float maskValue = 0f;
		this.effect.maskValue = maskValue;
		this.transition = maskValue;
		float tempValue = 0f;
		DOTween.To(delegate (float f)
		{
			this.transition = (this.effect.maskValue = f);
		}, tempValue, 1f, 0.5f).OnStart(delegate
		{
			Game.gameStream.Publish(new SceneEvent
			{
				type = SceneEvent.EventType.TransitionStarted
			});
		}).SetUpdate(true);
		while (this.transition < 1f)
		{
			yield return null;
		}
		// Pop needs at least two scenes on the stack; the uncovered scene becomes active again and
		// SetActive re-enables its roots.
		Scene oldScene = this.sceneStack.Pop();
		Scene newScene = this.sceneStack.Peek();
		this.DeactivateScene(oldScene);
		// The unload is started but not awaited.
		SceneManager.UnloadSceneAsync(oldScene);
		yield return base.StartCoroutine(this.SetActive(newScene));
		Game.gameStream.Publish(new SceneEvent
		{
			type = SceneEvent.EventType.Exited
		});
		if (onReady != null)
		{
			onReady();
		}
		maskValue = 1f;
		this.effect.maskValue = maskValue;
		this.transition = maskValue;
		maskValue = 1f;
		DOTween.To(delegate (float f)
		{
			this.transition = (this.effect.maskValue = f);
		}, maskValue, 0f, 0.5f).OnComplete(delegate
		{
			this.effect.enabled = false;
			this.IsInTransition = false;
			Game.gameStream.Publish(new SceneEvent
			{
				type = SceneEvent.EventType.TransitionCompleted
			});
		}).SetUpdate(true);
		yield break;
	}

	private void DeactivateScene(Scene scene)
	{
		if (this.BeforeSceneDeactivate != null)
		{
			this.BeforeSceneDeactivate();
		}
		GameObject[] rootGameObjects = scene.GetRootGameObjects();
		for (int i = 0; i < rootGameObjects.Length; i++)
		{
			GameObject gameObject = rootGameObjects[i];
			gameObject.SetActive(false);
		}
		Game.gameStream.Publish(new SystemEvent
		{
			type = SystemEvent.EventType.SCENE_DEACTIVATED
		});
	}

	private void ActivateScene(Scene scene)
	{
		SceneStackManager.SceneDefinition sceneInfo = this.GetSceneInfo(scene.name);
		// Loader, Menu and Cutscene scenes deactivate Game and publish nothing; every other type
		// activates Game and publishes SCENE_ACTIVATED.
		switch (sceneInfo.type)
		{
		case SceneType.Loader:
		case SceneType.Menu:
		case SceneType.Cutscene:
			Game.instance.Deactivate();
			foreach (GameObject gameObject in scene.GetRootGameObjects())
			{
				gameObject.SetActive(true);
			}
			break;
		default:
		{
			Game.instance.Activate();
			GameObject[] rootGameObjects = scene.GetRootGameObjects();
			for (int i = 0; i < rootGameObjects.Length; i++)
			{
				GameObject gameObject = rootGameObjects[i];
				gameObject.SetActive(true);
			}
			// Such scenes need an active object tagged SceneSettings with a SceneInfo component,
			// which is sent as the event info.
			Game.gameStream.Publish(new SystemEvent
			{
				type = SystemEvent.EventType.SCENE_ACTIVATED,
				info = GameObject.FindGameObjectWithTag("SceneSettings").GetComponent<SceneInfo>()
			});
			break;
		}
		}
	}
}
