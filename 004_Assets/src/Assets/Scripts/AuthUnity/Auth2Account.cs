/*
 * Serializable record of a user's game id with the username and password for that account, all set
 * by the constructor.
 */
using System;
using UnityEngine;

namespace RentaLia.Client.Auth2
{
	[System.Serializable]
	public class Auth2Account
	{
		public string UserGameID;
		public string Username;
		public string Password;

		public Auth2Account( string userGameID, string username, string password )
		{
			UserGameID = userGameID;
			Username = username;
			Password = password;
		}
	}
}
