/*
 * Carries the details of one successful login from the native auth client to subscribers of
 * AuthClientPlugin.OnLoginSuccess, as plain public fields.
 */
using UnityEngine;

public class AuthClientLoginData
{
    public string userGameId;
    public string token;
    public string type;
    public string username;
    public bool isBindable;
    public bool userChanged;
    public bool isNewAccount;

    /// <summary>
    /// The parameter order differs from the field order: username comes before type, and bindable
    /// fills isBindable.
    /// </summary>
    public AuthClientLoginData(string userGameId, string token, string username, string type, bool bindable, bool userChanged, bool isNewAccount)
    {
        this.userGameId = userGameId;
        this.token = token;
        this.username = username;
        this.type = type;
        this.isBindable = bindable;
        this.userChanged = userChanged;
        this.isNewAccount = isNewAccount;
    }
}
