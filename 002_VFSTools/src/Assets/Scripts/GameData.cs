/*
 * Serializable shapes that SetUserGameDatas turns into JSON with JsonUtility, which writes their
 * public fields by name.
 */
using System;
using System.Collections.Generic;

[Serializable]
public struct GameData
{
    public string name;
    public string value;
    /// <summary>
    /// The constructor defaults this to true, but a default-initialized struct has it false.
    /// </summary>
    public bool canDisplay;

    public GameData(string name, string value, bool canDisplay = true)
    {
        this.name = name;
        this.value = value;
        this.canDisplay = canDisplay;
    }
}

[Serializable]
public class UserGameData
{
    public string userGameId;
    public List<GameData> gameData;
}

[Serializable]
public class UserGameDataList
{
    public List<UserGameData> users;
}
