using UnityEngine;

// Keeps UserData as SerializableUserData's JSON in PlayerPrefs and in the Play Games saved game.
public static class UserDataSaveLoad
{
    public static string UserDataKey = "USER_DATA";

    // Reads the record from PlayerPrefs into UserData.Instance (a new record if there is none).
    public static void Load()
    {
        SerializableUserData data = null;
        string json = PlayerPrefs.GetString(UserDataKey, string.Empty);
        if (!string.IsNullOrEmpty(json))
        {
            data = JsonUtility.FromJson<SerializableUserData>(json);
        }
        UserData.Instance = new UserData(data);
    }

    public static void Save(SerializableUserData data)
    {
        string json = JsonUtility.ToJson(data);
        PlayerPrefs.SetString(UserDataKey, json);
        PlayerPrefs.Save();
        PlatformDependent.Save(json);
    }
}
