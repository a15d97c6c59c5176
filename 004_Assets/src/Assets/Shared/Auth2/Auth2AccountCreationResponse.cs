/*
 * Serializable fields of an account-creation reply: success flag, credentials, ids, login type,
 * creation time and access token.
 */
using System;
using UnityEngine;

namespace RentaLia.Client.Auth2
{
	[System.Serializable]
	public class Auth2AccountCreationResponse
	{
		public bool ok;
		public string username;
		public string password;
		public string account_id;
		public string user_game_id;
		public string login_type;
		public long time_created;
		public string access_token;
		public string token_type;
	}
}
