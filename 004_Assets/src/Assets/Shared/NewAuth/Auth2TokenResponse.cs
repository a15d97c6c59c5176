using System;
using UnityEngine;

namespace RentaLia.Client.Auth2
{
	/// <summary>
	/// Unlike the creation response, user_game_id is an array here and the login field is plural.
	/// </summary>
	[System.Serializable]
	public class Auth2TokenResponse
	{
		public bool ok;					// is the token request ok?
		public string[] user_game_id;		// user id's associated with this account
		public string login_types;		// the type of login used to generate this token
		public string access_token;		// the auth token
		public string token_type;		// what type of auth token is this?
	}
}
