/*
 * Pairs a command's validation code with the promise that settles when the command runs.
 * ExecutionResult holds an untyped promise, while ImmediateExecutionResult holds a promise of a
 * typed ICommandResponse.
 */
using RSG;
using UnityCommon;

using RentaLia.Server.Commands.Shared;

namespace RentaLia.Client.Commands
{
    public class ExecutionResult
    {
        public ExecutionResult(ValidationCode validationCode, IPromise promise)
        {
            ValidationCode = validationCode;
            Promise = promise;
        }

        public ValidationCode ValidationCode { get; private set; }
        public IPromise Promise { get; private set; }
    }

    /// <summary>
    /// Same pairing as ExecutionResult, but the promise yields the response of type T.
    /// </summary>
    public class ImmediateExecutionResult<T>
        where T : ICommandResponse
    {
        public ImmediateExecutionResult(ValidationCode validationCode, IPromise<T> promise)
        {
            ValidationCode = validationCode;
            Promise = promise;
        }

        public ValidationCode ValidationCode { get; private set; }
        public IPromise<T> Promise { get; private set; }
    }
}
