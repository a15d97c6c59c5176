/*
 * Lets a coroutine wait on an RSG promise. Each overload yields null every frame until its local
 * done flag is set by handlers chained on the promise. The resolve handler always sets the flag,
 * and the rejection handler sets it to allowFailure.
 */
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;

namespace RSG
{
    /// <summary>
    /// Extension methods live here.
    /// </summary>
    public static class PromiseExtensions
    {
        public static IEnumerator ToEnumerator(this IPromise promise, bool allowFailure = false)
        {
            var done = false;
            promise.Catch(ex =>
            {
                done = true && allowFailure;
            }).Done(()=> done = true);
            while (!done)
            {
                yield return null;
            }
        }
        
        /// <summary>
        /// Same wait loop for a promise that carries a result; the result value is not used.
        /// </summary>
        public static IEnumerator ToEnumerator<T>(this IPromise<T> promise, bool allowFailure = false)
        {
            var done = false;
            promise.Catch(ex =>
            {
                done = true && allowFailure;
            }).Done(()=> done = true);
            while (!done)
            {
                yield return null;
            }
        }
    }
}
