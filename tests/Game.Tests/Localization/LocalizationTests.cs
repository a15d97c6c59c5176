using System;
using System.Collections.Generic;
using System.IO;
using DalleNia;
using Game.Tests.Data;
using Localization;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests.Localization
{
    // The strings as the player has them: MTFLocalizationGlobal's manager (the player build's own asset, with the
    // startup strings), to which DLCLocalization adds the DLC's sources in Startup's LOADING_LOCALIZATION step.
    public class LocalizationTests : IDisposable
    {
        static readonly string Startup = Path.Combine(ShippedDlc.Folder, "startup");
        AssetBundle build;

        public LocalizationTests()
        {
            PlayerLoop.Reset();
        }

        public void Dispose()
        {
            Application.systemLanguage = SystemLanguage.English;
            PlayerLoop.Reset();
        }

        T BuildAsset<T>(string path) where T : UnityEngine.Object
        {
            if (build == null)
            {
                using (var www = UnityWebRequestAssetBundle.GetAssetBundle("file://" + Startup))
                {
                    var request = www.SendWebRequest();
                    Assert.True(PlayerLoop.RunUntil(() => request.isDone, 10f));
                    build = DownloadHandlerAssetBundle.GetContent(www);
                }
            }
            return (T)build.LoadAsset(path, typeof(T));
        }

        // Startup's localization step with the player's manager given (the shipped one, or a fresh one without startup strings).
        void LoadDlcStrings(MTFLocalizationManager manager)
        {
            MTFLocalizationGlobal.Instance.manager = manager;
            DLCLocalization.Instance.dlcSources = new List<DLCLocalizationSource> { BuildAsset<DLCLocalizationSource>("Assets/Localization/DLCLocalizationSource.asset") };
            ShippedDlc.Run(promise => DLCLocalization.Instance.Load(promise));
        }

        [Fact]
        public void TheDlcStringsLoadedAsStartupDoesReadInEnglish()
        {
            using (new ShippedDlc())
            {
                LoadDlcStrings(ScriptableObject.CreateInstance<MTFLocalizationManager>());

                Assert.True("LOADING_DLC".Localize_Has());
                Assert.Equal("Loading content", "LOADING_DLC".Localize_Get());
            }
        }

        [Fact]
        public void ADeviceLanguageTheSourcesLackReadsTheEnglishStrings()
        {
            Application.systemLanguage = SystemLanguage.German;
            MTFLocalizationGlobal.Instance.manager = BuildAsset<MTFLocalizationManager>("Assets/Localization/MTFLocalizationManager.asset");

            Assert.Equal(SystemLanguage.English, MTFLocalizationGlobal.Manager.CurrentLanguage);
            Assert.Equal("Signing in", "LOGGING_IN".Localize_Get());
        }

        [Fact]
        public void TheStartupStringsAreThereBeforeTheDlcLoads()
        {
            MTFLocalizationGlobal.Instance.manager = BuildAsset<MTFLocalizationManager>("Assets/Localization/MTFLocalizationManager.asset");

            Assert.Equal("Signing in", "LOGGING_IN".Localize_Get());
        }

        [Fact]
        public void AMissingKeyReadsAsTheKey()
        {
            MTFLocalizationGlobal.Instance.manager = BuildAsset<MTFLocalizationManager>("Assets/Localization/MTFLocalizationManager.asset");

            Assert.False("NO_SUCH_KEY".Localize_Has());
            Assert.Equal("NO_SUCH_KEY", "NO_SUCH_KEY".Localize_Get());
            Assert.Equal("NO_SUCH_KEY", (string)(LocalizedString)"NO_SUCH_KEY");
        }

        [Fact]
        public void ALocalizedStringFillsInItsArgumentsAndNamedParameters()
        {
            MTFLocalizationGlobal.Instance.manager = BuildAsset<MTFLocalizationManager>("Assets/Localization/MTFLocalizationManager.asset");

            Assert.Equal("Content error: RemoteBundle", (string)new LocalizedString("DLC_ERROR", "RemoteBundle"));
            Assert.Equal("Content error: LocalBundle", (string)new LocalizedString("DLC_ERROR").AddParam("0", "LocalBundle"));
        }
    }
}
