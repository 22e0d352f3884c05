/// <summary>
/// Saving, and loading as T, each with an optional file name that defaults to empty.
/// </summary>
public interface DataInterface
{
    void SaveData(string fileName = "");
    T LoadData<T>(string fileName = "");
}
