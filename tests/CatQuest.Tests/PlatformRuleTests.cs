using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UniRx;
using UnityEngine;
using Xunit;

// The game's own services: the log handler, the singleton base, the game stream, the JSON array helper and the PS4
// save. They change this process's log handler, objects and PlayerPrefs, so they run alone, on their own data folder.
[CollectionDefinition("Alone", DisableParallelization = true)]
public class AloneCollection { }

[Collection("Alone")]
public class PlatformRuleTests : IDisposable
{
    /// <summary>
    /// The value from before the test, put back in Dispose.
    /// </summary>
    readonly string previous = Environment.GetEnvironmentVariable("CATQUEST_DATA_PATH");
    readonly string dir = Path.Combine(Path.GetTempPath(), "cq-platform-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets a fresh folder.
    /// </summary>
    public PlatformRuleTests() { Directory.CreateDirectory(dir); Environment.SetEnvironmentVariable("CATQUEST_DATA_PATH", dir); }
    public void Dispose() { Environment.SetEnvironmentVariable("CATQUEST_DATA_PATH", previous); Directory.Delete(dir, true); }

    class Single : SingletonMonoBehaviour<Single> { }
    /// <summary>
    /// Reader is added first and the object is activated only after both components exist, so
    /// Reader's Awake runs before Single's.
    /// </summary>
    class Reader : MonoBehaviour { void Awake() { Assert.NotNull(Single.Instance); } }

    // Installed as Unity's log handler, the Logger hands each message on to the handler it replaced.
    [Fact]
    public void TheLoggerPassesMessagesOn()
    {
        var handler = Debug.unityLogger.logHandler;
        var received = new List<string>();
        Application.LogCallback callback = (message, stack, type) => received.Add(message);
        Application.logMessageReceived += callback;
        // Forces Logger's static constructor, which installs the handler; it runs at most once per
        // process.
        RuntimeHelpers.RunClassConstructor(typeof(Logger).TypeHandle);
        Debug.Log("through the Logger");
        // Puts the earlier handler back so later tests log as before.
        Debug.unityLogger.logHandler = handler;
        Application.logMessageReceived -= callback;
        Assert.Contains("through the Logger", received);
    }

    // A singleton that another object's Awake looks up before its own Awake stays the one instance.
    [Fact]
    public void ASingletonFoundBeforeItsAwakeStays()
    {
        var go = new GameObject("Single");
        go.SetActive(false);
        go.AddComponent<Reader>();
        var single = go.AddComponent<Single>();
        go.SetActive(true);
        // Unity's == reports a destroyed object as null, so this checks the object survived
        // activation.
        Assert.False(go == null);
        Assert.Same(single, Single.Instance);
        // Destroyed at once so the singleton does not carry into the next test.
        UnityEngine.Object.DestroyImmediate(go);
    }

    // A subscriber to all events gets each event published.
    [Fact]
    public void AllEventsGetsEachEvent()
    {
        var stream = new GameStream();
        var received = new List<IGameStreamEvent>();
        stream.AllEvents().Subscribe(received.Add);
        stream.Publish(new SceneEvent { type = SceneEvent.EventType.Entered });
        // Exactly one: the event is neither dropped nor delivered twice.
        Assert.Single(received);
    }

    // Arrays of bools, enums, objects and strings with quotes convert to JSON that reads back the same.
    [Fact]
    public void JsonArraysReadBackTheirElements()
    {
        // Lowercase booleans, with no spaces.
        Assert.Equal("[true,false]", JsonUtilHelper.ConvertToJsonArray(new[] { true, false }));
        Assert.Equal(new[] { SceneType.Cave, SceneType.Menu }, JsonUtilHelper.ConvertFromJsonArray<SceneType>(JsonUtilHelper.ConvertToJsonArray(new[] { SceneType.Cave, SceneType.Menu })));
        // Embedded quotes and backslashes must be escaped and read back unchanged.
        Assert.Equal(new[] { "say \"mew\"", "a\\b" }, JsonUtilHelper.ConvertFromJsonArray<string>(JsonUtilHelper.ConvertToJsonArray(new[] { "say \"mew\"", "a\\b" })));
        var skills = JsonUtilHelper.ConvertFromJsonArray<SkillSaveObject>(JsonUtilHelper.ConvertToJsonArray(new[] { new SkillSaveObject { id = "flamepurr", level = 2 } }));
        Assert.Equal("flamepurr", skills[0].id);
        Assert.Equal(2, skills[0].level);
    }

    // The PS4 save, kept in PlayerPrefs: an older one loads patched also when only the returned object is used.
    [Fact]
    public void AnOlderPS4SaveLoadsPatched()
    {
        // A version-3 save under the key the PS4 adapter reads; it loads as version 4 with its
        // level kept.
        PlayerPrefs.SetString("ps4mount:/save.dat", JsonUtility.ToJson(new SaveObjectV3 { version = 3, level = 7 }));
        var loaded = PlatformAdapter.PS4.SaveUtil.Load("save.dat");
        Assert.Equal(4, loaded.version);
        Assert.Equal(7, loaded.level);
    }
}
