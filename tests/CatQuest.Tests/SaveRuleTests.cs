/*
 * Saves through SaveUtil, loads the file back and checks how Load reports a changed, unreadable or
 * absent file. xUnit builds a new instance for each test, so each test gets its own temp
 * directory, made in the constructor and deleted with its contents in Dispose. SaveOne writes
 * known values, and LoadError loads expecting a failure and returns the error that was reported.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

// SaveUtil: a save carries a salted hash; loading checks it and refuses a changed, unreadable or missing file.
public class SaveRuleTests : IDisposable
{
    /// <summary>
    /// The GUID gives every instance its own directory, so no test sees another test's save.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "cq-save-" + Guid.NewGuid().ToString("N"));
    string File_ => Path.Combine(dir, "save.dat");

    public SaveRuleTests() { Directory.CreateDirectory(dir); }
    public void Dispose() { Directory.Delete(dir, true); }

    void SaveOne()
    {
        SaveUtil.Save(File_, new SaveObject { level = 7, gold = 1234, checkpoint = new UnityEngine.Vector3(3, 4, 0), mainQuestId = "MainQuest_002" });
    }

    SaveUtil.LoadError LoadError()
    {
        SaveUtil.LoadError error = null;
        // On failure Load must return null, and the error reaches the test only through the
        // callback.
        Assert.Null(SaveUtil.Load(File_, so => Assert.Fail("loaded"), e => error = e));
        return error;
    }

    [Fact]
    public void ASavedGameLoadsBackWithItsValues()
    {
        SaveOne();
        SaveObject loaded = null;
        SaveUtil.Load(File_, so => loaded = so, e => Assert.Fail(e.message));
        Assert.Equal(4, loaded.version);
        Assert.Equal(7, loaded.level);
        Assert.Equal(1234, loaded.gold);
        Assert.Equal(4f, loaded.checkpoint.y);
        Assert.Equal("MainQuest_002", loaded.mainQuestId);
    }

    [Fact]
    public void AnOlderSaveLoadsPatchedAlsoWithoutACallback()
    {
        var old = new SaveObjectV3 { version = 3, level = 7 };
        // The hash is taken over the JSON before the hash and salt fields are filled in, using the
        // same salt that is set below.
        old.hash = (string)typeof(SaveUtil).GetMethod("GetHash", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { UnityEngine.JsonUtility.ToJson(old, true), "00" });
        old.salt = "00";
        File.WriteAllText(File_, UnityEngine.JsonUtility.ToJson(old, true));
        var loaded = SaveUtil.Load(File_);
        Assert.Equal(4, loaded.version);
        Assert.Equal(7, loaded.level);
    }

    [Fact]
    public void ATamperedSaveIsRefused()
    {
        SaveOne();
        // The gold value is changed in the text while the stored hash stays the same, so
        // validation must fail.
        File.WriteAllText(File_, File.ReadAllText(File_).Replace("1234", "99999"));
        var error = LoadError();
        Assert.Equal(SaveUtil.LoadError.ErrorType.ValidationError, error.type);
        Assert.Equal("Save file validation failed. It may have been tampered with.", error.message);
    }

    [Fact]
    public void AnUnreadableSaveIsRefused()
    {
        File.WriteAllText(File_, "not a save");
        Assert.Equal(SaveUtil.LoadError.ErrorType.InvalidFileError, LoadError().type);
    }

    [Fact]
    public void AMissingSaveIsReportedAsNoFile()
    {
        // Nothing is written in this fresh directory, so no file exists to load.
        Assert.Equal(SaveUtil.LoadError.ErrorType.NoFileFoundError, LoadError().type);
    }
}
