// The loot scene "AwesomeLootScene", which UIManager loads after a won mission (and a bought crate, collected mail or
// rewards): the loot menu on its canvas (the crate's group with its open button, collect-all and skip buttons, the
// summary with its continue button), the crate, the main camera, and the card that each reward of the player's last
// crate is dealt on, in a row before the camera (its details button opens the reward's details; a tap on it, the
// player's OnMouseDown, collects it and closes them).
// The scripts hold nothing that runs this scene (in Unity the scene's state machine does): the host plays its steps.
using System.Collections;
using System.Linq;
using DalleNia;
using DalleNia.UI;
using DalleNia.UI.Menus;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;

public sealed partial class Host
{
    void BuildLootScene()
    {
        var canvas = Root<Canvas>("LootCanvas");
        canvas.gameObject.AddComponent<GraphicRaycaster>();
        var menu = Child<LootMenu>(canvas, "LootMenu");
        menu.gameObject.AddComponent<Animator>();
        menu.CrateGroup = Child<RectTransform>(menu, "CrateGroup").gameObject;
        Button(menu.CrateGroup.transform, "OpenButton", menu, "OpenCrate");
        menu.CollectAllButton = Button(menu, "CollectAllButton", menu, "CollectAllLoot").gameObject;
        menu.SkipGroup = Child<RectTransform>(menu, "SkipGroup").gameObject;
        Button(menu.SkipGroup.transform, "SkipButton", menu, "SkipLootStep");
        menu.SummaryGroup = Child<RectTransform>(menu, "SummaryGroup").gameObject;
        Button(menu.SummaryGroup.transform, "ContinueButton", menu, "FinishLootCollection");

        var crate = Root<Crate>("Crate");
        crate.gameObject.AddComponent<AudioSource>();
        crate.idleSFX = crate.openSFX = Sound;
        Blank(crate);

        var camera = Root<Camera>("Main Camera"); // facing the cards, which lie in a row across its view
        camera.gameObject.tag = "MainCamera";
        camera.transform.position = new Vector3(0f, 0f, -10f);
        var cards = Root<Transform>("Cards");
        var prefab = new GameObject("Prefabs");
        prefab.SetActive(false);
        var card = Child<Reward>(prefab, "RewardCard");
        card.gameObject.AddComponent<Animator>();
        card.gameObject.AddComponent<AudioSource>();
        card.gameObject.AddComponent<BoxCollider>();
        card.CharacterToken_FlipSFX = card.AbilityCard_FlipSFX = card.Circuits_FlipSFX = card.Dynore_FlipSFX = card.Key_FlipSFX = card.XP_FlipSFX = card.Base_FlipSFX = Sound;
        card.lootCardPlane = Child<MeshRenderer>(card, "lootCardPlane");
        card.lootCardPlane.material = new Material(Shader.Find("Standard"));
        var details = Child<Canvas>(card, "CardCanvas"); // the card's own canvas, with its details button
        details.renderMode = RenderMode.WorldSpace;
        Button(details, "DetailsButton", card, "PushPopup");
        Blank(card);
        Wake();
        menu.StartCoroutine(Loot(menu, crate, card, cards));
    }

    // The crate waits until the player opens it, opens, and deals a card for each reward; when every card is collected
    // (tapped once its intro has played, or all at once), the summary shows, and its continue goes back to the menus.
    static IEnumerator Loot(LootMenu menu, Crate crate, Reward card, Transform cards)
    {
        menu.Init();
        menu.SetCrateGroup(true);
        yield return null;
        crate.SetState(Crate.State.IDLE);
        while (!menu.crateOpened) yield return null;
        crate.SetState(Crate.State.OPEN);
        crate.PlayParticleFX();
        menu.SetCrateGroup(false);
        menu.CollectAllButton.SetActive(true);
        var dealt = AccountManager.Current.rewards.Select((r, i) =>
        {
            var reward = Object.Instantiate(card, cards);
            reward.transform.localPosition = new Vector3((i - (AccountManager.Current.rewards.Count - 1) / 2f) * 1.5f, 0f, 0f); // its place in the row
            reward.Init(StaticData.Instance.reward(r.Key), r.Value, i == 0);
            return reward;
        }).ToList();
        while (!menu.collectAll && !menu.skipStep && !dealt.All(r => r.Collected)) yield return null;
        while (!dealt.All(r => r.IntroComplete)) yield return null;
        foreach (var reward in dealt) reward.CollectReward(true);
        menu.SetSummary();
        while (!menu.lootCollected) yield return null;
        UIManager.Instance.LoadScene("Empty");
    }
}
