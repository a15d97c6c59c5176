/*
 * Wraps an async command and its send options so it can wait while an immediate command is
 * outstanding; its promise is settled once the command is finally executed.
 */
using RSG;

namespace RentaLia.Client.Commands
{
	public class AsyncCommandInfo
	{
		public IClientAsyncCommand command;
		public bool sendQueue;
		public bool ignorePause;
		public bool ignoreRequestNumber;
		/// <summary>
		/// Returned to the caller up front and settled later from the replayed command's own
		/// promise.
		/// </summary>
		public Promise promise = new Promise();

		public AsyncCommandInfo (IClientAsyncCommand command, bool sendQueue = false, bool ignorePause = false, bool ignoreRequestNumber = false)
		{
			this.command = command;
			this.sendQueue = sendQueue;
			this.ignorePause = ignorePause;
			this.ignoreRequestNumber = ignoreRequestNumber;
		}
	}
}
