// The battle's scenes: "CombatScene", which UIManager loads beside a level, holds the game manager with its serialized
// references (the static data's lists, the constants, the HUD, the player slots and the prefabs it instantiates), the
// battle camera and the in-game HUD with each side's cards and energy; each level that the content's LevelData names
// is the ground the units stand on (the "Level" layer that placing a card aims at) with its lights; the drones that end a
// round stand beside the HUD, with their Retry and Exit buttons.
using System.Collections.Generic;
using System.Linq;
using DalleNia;
using DalleNia.Events;
using DalleNia.Shared;
using DalleNia.UI;
using Localization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;

public sealed partial class Host
{
    GameObject prefabs;

    void RegisterBattleScenes()
    {
        SceneManager.RegisterScene("CombatScene", BuildCombatScene);
        EventManager.Instance.Subscribe<StartupCompleteEvent>(e =>
        {
            foreach (var level in StaticData.Instance.allLevels.levels.Concat(StaticData.Instance.allLevels.arenas)) SceneManager.RegisterScene(level.scene.sceneName, BuildLevel);
        });
    }

    void BuildLevel()
    {
        var ground = Root<BoxCollider>("Ground");
        ground.gameObject.layer = LayerMask.NameToLayer("Level");
        ground.size = new Vector3((float)GameConstants.LEVEL_WIDTH * 2f, 0.1f, 1000f);
        Root<Light>("TopLight").gameObject.tag = "TopLight";
        Root<Light>("RimLight").gameObject.tag = "RimLight";
        Wake();
    }

    void BuildCombatScene()
    {
        prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        var camera = Root<Camera>("Main Camera");
        camera.gameObject.tag = "MainCamera";
        camera.transform.position = new Vector3((float)GameConstants.LEVEL_WIDTH * 0.2f, 40f, 0f); // above the field's middle
        camera.transform.rotation = Quaternion.Euler(90f, -90f, 0f); // looking down, the field's length across the screen
        Blank(camera.gameObject.AddComponent<CameraController>());

        var canvas = Root<Canvas>("InGameHud");
        canvas.gameObject.AddComponent<GraphicRaycaster>();
        var hud = canvas.gameObject.AddComponent<InGameHud>();
        hud.playerUI = PlayerUI(hud, "PlayerUI");
        hud.enemyUI = PlayerUI(hud, "EnemyUI");
        hud.statusTextAnimator = Child<Animator>(hud, "statusText");
        hud.statusText = hud.statusTextAnimator.gameObject.AddComponent<TextMeshProUGUI>();
        hud.pauseButton = Button(hud, "pauseButton", hud, "PauseGame").gameObject; // opens the pause popup
        Blank(hud);

        var gm = Root<GameManager_Local>("GameManager");
        gm.hud = hud;
        gm.unitData = StaticData.Instance.allUnits;
        gm.abilityData = StaticData.Instance.allAbilities;
        gm.leaderBonusData = StaticData.Instance.allLeaderBonuses;
        gm.constantsData = ScriptableObject.CreateInstance<GameConstantsData>();
        gm.winMusic = gm.lossMusic = Sound;
        gm.playerSlots = new[] { Player<Player_Local>(gm, "Player", hud.playerUI), Player<PlayerAI_Local>(gm, "Opponent", hud.enemyUI) };
        gm.playerAIHolder = Player<PlayerAI_Local>(gm, "AutoPlayer", PlayerUI(hud, "AutoPlayUI"));
        var drones = Root<Canvas>("DroneCanvas"); // beside the HUD, which the round's end hides before it shows a drone
        drones.gameObject.AddComponent<GraphicRaycaster>();
        gm.victoryMenu = Drone<VictoryDroneMenu>(drones, "VictoryDrone", "VICTORY");
        gm.lossMenu = Drone<DroneMenu>(drones, "LossDrone", "DEFEAT");
        gm.darkOverlay = Child<SpriteRenderer>(gm, "darkOverlay").gameObject;
        gm.dropZone = Child<SpriteRenderer>(gm, "dropZone").gameObject; // the sprite that ShowDropZone sizes to the held card
        gm.dropZone.SetActive(false);
        gm.ghostMaterial = gm.holoMats = new Material(Shader.Find("Standard"));
        gm.rotationTween = gm.betweenWaveTween = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
        var hudPrefab = Prefab<UnitHud>("UnitHud");
        hudPrefab.gameObject.AddComponent<AudioSource>();
        var art = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero); // missing art is blank
        foreach (var field in new[] { "fillImages", "levelBGImages", "frames" }) Set(hudPrefab, field, new[] { art, art });
        Set(hudPrefab, "armourTicks", Enumerable.Range(0, GameConstants.MAX_ARMOUR).Select(i => Child<Image>(hudPrefab, "ArmourTick" + i).gameObject).ToList());
        Blank(hudPrefab);
        hudPrefab.healthDamage.gameObject.AddComponent<Animator>();
        gm.unitHudPrefab = hudPrefab.gameObject;
        var timer = Prefab<UnitDeployTimer>("UnitDeployTimer");
        Blank(timer);
        gm.unitDeployTimerPrefab = timer.gameObject;
        Blank(gm);
        Object.DestroyImmediate(gm.gameStateDebug.gameObject); // a test view the scene leaves empty
        Wake();
    }

    // A side's HUD: energy, timer, the card panel with its four slots (beside the HUD's widgets, which are hidden until
    // the round starts while the cards are dealt) and the card it deals into them, the mission's checkpoints, the
    // leader bonus and arena widgets.
    PlayerUI PlayerUI(InGameHud hud, string name)
    {
        var ui = Child<PlayerUI>(hud, name);
        ui.gameObject.AddComponent<Animator>();
        ui.m_Panel = Child<CardPanel>(hud, name + "Cards");
        ui.m_Panel.m_Slots = Enumerable.Range(0, 4).Select(i => Child<CardSlot>(ui.m_Panel, "Slot" + i)).ToArray();
        for (int i = 0; i < ui.m_Panel.m_Slots.Length; i++) ui.m_Panel.m_Slots[i].m_Slot = i;
        ui.m_PreviewSlot = Child<CardSlot>(ui, "m_PreviewSlot");
        ui.m_OpponentMoveSlot = Child<CardSlot>(ui, "m_OpponentMoveSlot");
        ui.arenaPlayerHuds = new[] { Child<ArenaPlayerHud>(ui, "PlayerArenaHud"), Child<ArenaPlayerHud>(ui, "OpponentArenaHud") };
        var mission = Child<MissionModeHud>(ui, "missionHud");
        Set(mission, "CheckPoints", Enumerable.Range(0, 3).Select(i => Blanked(Child<MissionCheckPoint>(mission, "CheckPoint" + i))).ToList());
        ui.missionHud = mission;
        var card = Prefab<RectTransform>("Card").gameObject.AddComponent<Card>();
        card.gameObject.AddComponent<UIDraggable>();
        card.gameObject.AddComponent<AudioSource>();
        card.gameObject.AddComponent<Animator>();
        card.cardSelectSFX = new[] { Sound };
        Blank(card);
        ui.m_CardPrefab = card.gameObject;
        Set(ui, "autoPlayBtn", Button(ui, "autoPlayBtn", ui, "AutoPlay").gameObject);
        foreach (var arena in ui.arenaPlayerHuds) Set(arena, "healthChunks", Enumerable.Range(0, GameConstants.NUM_HP_SEGMENTS).Select(i => Child<Image>(arena, "HealthChunk" + i).gameObject).ToArray());
        foreach (var c in new Component[] { ui, mission }.Concat(ui.arenaPlayerHuds)) Blank(c);
        return ui;
    }

    static readonly AudioClip Sound = AudioClip.Create("Sound", 44100, 2, 44100, false); // silent, as missing sounds are

    T Player<T>(GameManager_Local gm, string name, PlayerUI ui) where T : Player_Local
    {
        var player = Child<T>(gm, name);
        Set(player, "playerUI", ui);
        Blank(player);
        return player;
    }

    // A drone with its title and its buttons: retry the mission, or exit.
    T Drone<T>(Canvas canvas, string name, string title) where T : DroneMenu
    {
        var drone = Child<T>(canvas, name);
        drone.gameObject.AddComponent<Animator>();
        Set(drone, "titleLabel", Child<TextMeshProUGUI>(drone, "titleLabel")).text = title.Localize_Get();
        Button(drone, "RetryButton", drone, "Retry");
        Button(drone, "ExitButton", drone, "Exit");
        Blank(drone);
        drone.gameObject.SetActive(false);
        return drone;
    }

    // An object of the scene's prefabs: under an inactive holder, so that it wakes only in its copies.
    T Prefab<T>(string name) where T : Component
    {
        return Child<T>(prefabs, name);
    }

    static T Blanked<T>(T c) where T : Component
    {
        Blank(c);
        return c;
    }
}
