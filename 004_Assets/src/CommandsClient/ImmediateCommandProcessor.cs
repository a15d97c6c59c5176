/*
 * Wraps a client command that is sent for immediate handling. It serializes the command together
 * with its code. On a reply it applies the server notifications, runs the command's own processing
 * and settles the caller's promise with the typed response. Instances come only from Create, which
 * builds a processing step that throws when the server reports an error and otherwise hands the
 * typed response to the command. A non-200 status rejects the promise and rethrows, and Reject can
 * settle the promise from outside.
 */
namespace RentaLia.Client.Commands
{
    using RentaLia.Server.Commands.Shared;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using RSG;
    using System;
    using System.Text;

    public class ImmediateCommandProcessor<T> : ICommandProcessor
        where T : ICommandResponse
    {
        private ImmediateCommandProcessor(IClientImmediateCommand<T> command, Action<ImmediateCommandProcessingResponse, GameContext> processingAction, Promise<T> promise)
        {
            processAction = processingAction;
            this.command = command;
            finishedPromise = promise;
        }

        private Promise<T> finishedPromise { get; set; }

        private IClientImmediateCommand<T> command { get; set; }

        private Action<ImmediateCommandProcessingResponse, GameContext> processAction { get; set; }

        public byte[] serialize()
        {
            // The payload pairs the command's code with the command's full JSON object form, and
            // the result is the UTF-8 bytes of that pair.
            CommandPair pair = new CommandPair { code = command.Code, command = JObject.FromObject(command) };
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(pair));
        }

        public void Reject(Exception e)
        {
            // Skips a second rejection when the promise is already rejected, so repeated failures
            // reach it only once.
            if (finishedPromise.CurState != PromiseState.Rejected)
            {
                finishedPromise.Reject(e);
            }
        }

        public void Process(UnityWebResponse response, GameContext context)
        {
            if (response.responseCode == 200)
            {
                ImmediateCommandProcessingResponse processingResponse = JsonConvert.DeserializeObject<ImmediateCommandProcessingResponse>(response.stringValue);
                // Notifications are applied before the command's own processing, so the command
                // runs against the state they update.
                CommandQueue.ProcessNotifications(processingResponse.EncodedServerNotifications, context);
                processAction(processingResponse, context);
                // The response is deserialized a second time here. If processAction threw on a
                // server error, execution never reaches this point and the promise is not resolved
                // here.
                T commandResponse = JsonConvert.DeserializeObject<T>(processingResponse.Response);

                finishedPromise.Resolve(commandResponse);
            }
            else
            {
                var exception = new Exception($"Error processing immediate command: {response.responseCode} ({ response.errorMessage})");
                finishedPromise.Reject(exception);

                throw exception;
            }
        }

        public static ImmediateCommandProcessor<T> Create(IClientImmediateCommand<T> command, Promise<T> promise)
        {
            return new ImmediateCommandProcessor<T>(command,
                 (ImmediateCommandProcessingResponse response, GameContext context) =>
                 {
                     if (response.IsError)
                     {
                         var error = JsonConvert.DeserializeObject<ErrorResponse>(response.Response);
                         throw new Exception("Immediate command failed to process on the server: " + error.message);
                     }

                     T commandResponse = JsonConvert.DeserializeObject<T>(response.Response);
                     command.Process(commandResponse, context);
                 }, promise);
        }
    }
}
