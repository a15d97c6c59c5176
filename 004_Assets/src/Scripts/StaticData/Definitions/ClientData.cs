/*
 * Singleton asset that holds the popup, menu and card display lookups, loaded at startup through a
 * reference. PerformLoad must run as a coroutine: it waits for the load, stores the result as the
 * singleton instance and only then resolves the optional promise.
 */
using System;
using System.Collections;
using RentaLia.ExtensionMethods;
using RentaLia.EventSystems;
using DLC;
using FullInspector;
using RSG;
using Sirenix.OdinInspector;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DalleNia
{  
    [HideMonoScript]
    public class ClientData : SingletonScriptableObjectWithPath<ClientData>, IScriptablePath
    {
        public PopupLookup popups;
        public MenuLookup menus;
        public CardDisplayLookup cardDisplay;

        public string ScriptableObjectPath
        {
            get
            {
                return "Assets/StaticData/ClientData.asset";
            }
        }

        /// <summary>
        /// Callers that pass a promise can chain steps that read the instance, because it is set
        /// before Resolve runs.
        /// </summary>
        public static IEnumerator PerformLoad(ClientDataRef dataRef, Promise promise = null)
        {
            WaitForObjLoadRequest<ClientData> request = new WaitForObjLoadRequest<ClientData>(dataRef);
            yield return request;

            instance_ = request.Result;
            promise?.Resolve();
        }
    }
}
