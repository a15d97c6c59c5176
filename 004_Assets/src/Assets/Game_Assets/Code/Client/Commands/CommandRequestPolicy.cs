/*
 * Holds the queue's timing and failure settings: the request interval, how many consecutive
 * network failures stop processing, and the callbacks that run on failure.
 */
using System;
namespace RentaLia.Client.Commands
{
	public class CommandRequestPolicy
	{
		public TimeSpan TimeBetweenRequests;
		public int MaximumFailuresBeforeCatastrophicError;
		public Action RepeatedNetworkErrorCallback;
		public ProcessingErrorCallbackDelegate ProcessingErrorCallback;

		public delegate void ProcessingErrorCallbackDelegate(Exception e);
	}
}
