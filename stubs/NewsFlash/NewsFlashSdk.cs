// Stand-in for the NewsFlash SDK (com.rentalia.newsflash, the news-on-launch and cross-promotion service's Android
// library behind the Java bridge). Its CrossPromo.load fetches a placement's news from the service, which this machine
// cannot reach (no network but loopback): each load fails, as the SDK reports a failure, by a message "jsonDataFailed"
// with "<placement>&<error>" to the game's CrossPromotion object.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace NewsFlashStandIn
{
    static class NewsFlashSdk
    {
        const string Receiver = "CrossPromotion";

        [ModuleInitializer]
        internal static void Register()
        {
            AndroidJNI.RegisterClass("com/rentalia/newsflash/CrossPromo", new Dictionary<string, Func<object[], object>>
            {
                ["load"] = args =>
                {
                    PlayerLoop.SendMessage(Receiver, "jsonDataFailed", args[0] + "&the news service cannot be reached");
                    return null;
                },
            });
        }
    }
}
