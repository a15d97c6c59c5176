using System;
using System.Collections;
using DLC;
using DalleNia.Server;
using DalleNia.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RentaLia.Client;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using RSG;
using UnityCommon.Singleton;
using UnityCommon.Util;
using UnityEngine;

namespace DalleNia
{
	public class AccountManager : SingletonBehaviour<AccountManager>
	{
		public enum CheckMailMode { ONCE, FOREVER }

		private const string PROCESSING_ENDPOINT = "/commands";
		private const string IMMEDIATE_PROCESSING_ENDPOINT = "/commands/immediate";
		private const string SAVE_PACK = "save";
		private const string SAVE_FOLDER = "account";

		public static PlayerConfig Current { get; private set; }
		public static GameContext Context { get; private set; }
		public static GameServer Server { get; private set; }
		public static DLCData DLCData { get; private set; }
		public static string UserBBBID { get; private set; }
		public static bool StartingUp { get; set; } = true;
		public static CommandQueue CommandQueue { get { return Instance.commandQueue; } }

		public bool SuccessfullyTalkedToServer { get; private set; }

		public CommandQueue commandQueue;

		private ExternalStateProcessor externalState;
		private SaveFile<PlayerConfig> playerSave;
		private SaveFile<SerializableCommandQueue> queueSave;
		private SaveFile<SerializableExternalState> stateSave;
		private SerializableCommandQueue savedQueue;
		private SerializableExternalState savedStates;
		private bool paused;
		private Coroutine mailCheck;

		public IPromise Load()
		{
			StopAllCoroutines();
			StartingUp = true;
			commandQueue = null;
			Context = null;
			Server = new GameServer(ServerSettings.gameServerAddress, ClientVersion.Revision.ToString());

			return Server.RenewAuthToken(AuthClientPlugin.Instance.HasSaveData()).Then(auth =>
			{
				UserBBBID = auth.loginData.userGameId;
				return Server.GetWithAuthRetry(string.Format("/player/{0}", UserBBBID));
			}).Then(response =>
			{
				SuccessfullyTalkedToServer = true;
				if (response.responseCode == 200 || response.responseCode == 415)
				{
					Current = PlayerConfig.create(response.stringValue);
				}
				else if (response.responseCode == 404)
				{
					Current = new PlayerConfig(UserBBBID);
				}
				else
				{
					throw new Exception(string.Format("Error loading player: {0} ({1})", response.responseCode, response.errorMessage));
				}

				Current.playerID = UserBBBID;
				RestoreSave();
				setRequestNumber(Current.requestNumber);
				Server.SetCohortID(Current.cohortID);
			});
		}

		// The local save wins over the server's record only while it still holds commands the server has not processed.
		private void RestoreSave()
		{
			playerSave = new SaveFile<PlayerConfig>(SAVE_PACK, SAVE_FOLDER, "player");
			queueSave = new SaveFile<SerializableCommandQueue>(SAVE_PACK, SAVE_FOLDER, "commands");
			stateSave = new SaveFile<SerializableExternalState>(SAVE_PACK, SAVE_FOLDER, "states");

			PlayerConfig saved = playerSave.Load();
			savedQueue = queueSave.Load();
			savedStates = stateSave.Load();

			if (saved == null || saved.playerID != Current.playerID)
			{
				savedQueue = null;
				savedStates = null;
			}
			else if (savedQueue != null && (JArray.Parse(savedQueue.sentCommands.ToStringFromBase64()).Count > 0 ||
				JObject.Parse(savedQueue.pendingcommands.ToStringFromBase64())["commands"].HasValues))
			{
				Current = saved;
			}
		}

		public IPromise CheckDLC()
		{
			if (GlobalLookupManager.ignoreDLC)
			{
				return Promise.Resolved();
			}

			return Server.GetWithAuthRetry(string.Format("/dlc/{0}/{1}/{2}", GlobalLookupManager.Instance.platform, ClientVersion.Revision, Current.cohortID)).Then(response =>
			{
				if (response.responseCode != 200)
				{
					throw new Exception(string.Format("Error checking DLC: {0} ({1})", response.responseCode, response.errorMessage));
				}

				DLCData = JsonConvert.DeserializeObject<DLCData>(response.stringValue);
			});
		}

		public IPromise InitPlayerData()
		{
			if (Current.level == 0)
			{
				Current.Initialize(StaticData.Instance, Environment.TickCount);
			}

			externalState = new ExternalStateProcessor(savedStates);
			Context = new GameContext(Current, StaticData.Instance, externalState);
			commandQueue = new CommandQueue(Server, new CommandRequestPolicy
			{
				TimeBetweenRequests = TimeSpan.FromSeconds(ServerSettings.SecondsBetweenRequests),
				MaximumFailuresBeforeCatastrophicError = ServerSettings.MaxRetries,
				RepeatedNetworkErrorCallback = () => ServerErrorHandler.Instance.ShowShutdownPopup("MAJOR_SERVER_ISSUE_TITLE", "CHECK_CONNECTION"),
				ProcessingErrorCallback = e => Current.ProcessingErrorCallback(e)
			}, PROCESSING_ENDPOINT, IMMEDIATE_PROCESSING_ENDPOINT, Context, savedQueue);
			commandQueue.ProcessingFinished += () => Save(false);
			paused = false;
			StartCoroutine(commandQueue.StartProcessing());

			return Promise.Resolved();
		}

		public IPromise sendStartupCommands()
		{
			return Schedules.Instance.GetScheduleData(Server).Then(() => Promise.All(
				commandQueue.Execute(new PlayerLoginCommand()).Promise,
				commandQueue.Execute(new GetMailboxCommand(Current.mailbox.mailMessages, PlayerTime.Now), true).Promise));
		}

		public void CheckForMail(int seconds, bool checkNow, CheckMailMode mode)
		{
			if (mailCheck != null)
			{
				StopCoroutine(mailCheck);
			}
			mailCheck = StartCoroutine(CheckMail(seconds, checkNow, mode));
		}

		private IEnumerator CheckMail(int seconds, bool checkNow, CheckMailMode mode)
		{
			if (!checkNow)
			{
				yield return new WaitForSeconds(seconds);
			}

			while (true)
			{
				commandQueue.Execute(new GetMailboxCommand(Current.mailbox.mailMessages, PlayerTime.Now));
				if (mode != CheckMailMode.FOREVER)
				{
					yield break;
				}
				yield return new WaitForSeconds(seconds);
			}
		}

		public void Save(bool force)
		{
			if (Current == null || (paused && !force))
			{
				return;
			}

			Current.requestNumber = Server.requestNumber;
			playerSave.Save(Current);
			queueSave.Save(commandQueue != null ? commandQueue.Serialize() : savedQueue);
			stateSave.Save(externalState != null ? externalState.Serialize() : savedStates);
		}

		// While saving is off the queue holds its commands back, so nothing of the unfinished step reaches the server or the save.
		public void SetSavingEnabled(bool enabled)
		{
			if (enabled)
			{
				ForcePauseOff();
			}
			else if (!paused)
			{
				paused = true;
				commandQueue.Pause();
			}
		}

		public void ForcePauseOff()
		{
			if (paused)
			{
				paused = false;
				commandQueue.Unpause();
			}
		}

		public void setRequestNumber(ulong requestNumber)
		{
			Server.requestNumber = requestNumber;
		}

		void OnApplicationPause(bool pause)
		{
			if (pause)
			{
				Save(false);
			}
		}

		void OnApplicationQuit()
		{
			Save(false);
		}
	}
}
