/*
 * Holds game-wide tuning values and lookup tables as public, writable static fields, plus helpers
 * that read those tables. Defaults come from the field initializers. Load overwrites a subset of
 * them from a GameConstantsData instance: level size, match timings, energy, tick delay, debug
 * flag, hand size, spawn-grid parameters and unit speeds. It then rebuilds the spawn grid and sets
 * the loaded flag. Anything read before Load runs sees the initializer defaults, and fields that
 * Load does not touch keep their defaults for the whole run.
 */
using FixMath.NET;
using System.Collections.Generic;
using UnityEngine;

namespace DalleNia.Shared
{
    public static class GameConstants
    {
        /// <summary>
        /// NUM_LOADOUTS is the last member, so its value (4) equals the number of members before it
        /// (TEAM_1 = 0 through PVP_TEAM = 3).
        /// </summary>
        public enum PLAYER_TEAM_LOADOUTS { TEAM_1, TEAM_2, TEAM_3, PVP_TEAM, NUM_LOADOUTS };

        /// <summary>
        /// The Color32 value converts implicitly to a Unity Color, giving about 0.42 on each colour
        /// channel and a fully opaque alpha.
        /// </summary>
        public static Color COLOR_COLLECTED = new Color32(107, 107, 107, 255);

        public static int NEW_DAY_OFFSET = 4;

        public static int PLAYER_TEAM = 0;
        public static int ENEMY_TEAM = 1;
        public static int WIN = 0;
        public static int LOSE = 1;
        public static int DRAW = 2;

        public static int HARD_DIFFICULTY_MOD = 5;
        public static int EXTREME_DIFFICULTY_MOD = 10;

        public static int ARENA_PLAY_COST = 1;
        public static int REFILL_ARENA_CARDS_COST = 5;
        public static int NUM_ARENA_OPPONENTS = 3;
        public static int MAX_ARENA_CARDS = 3;
        public static int NUM_ARENA_MISSIONS = 7;

        public static int POINTS_WINNING = 100;
        public static int POINTS_PER_DEFENSE_ACTIVATED = 25;
        public static int POINTS_NO_DEFENSE_ACTIVATED = 100;

        /// <summary>
        /// TEAM_BASE_VALUE is the starting value in GetTeamValue, and the three rarity bonuses are
        /// added per card in CardValue.
        /// </summary>
        public static int TEAM_BASE_VALUE = 100;
        /// <summary>
        /// CardValue multiplies a card's level by HERO_LEVEL_BONUS when the card is a leader; other
        /// cards use a multiplier of 1.
        /// </summary>
        public static int HERO_LEVEL_BONUS = 2;
        public static int RARITY_BONUS_AWESOME = 30;
        public static int RARITY_BONUS_EPIC = 40;
        public static int RARITY_BONUS_MEGA_EPIC = 50;

        public static float SUDDEN_DEATH_ENERGY_MOD = 1.5f;

        /// <summary>
        /// Read as inclusive bounds, the three ranges join without gap or overlap and together
        /// cover -20 to 20.
        /// </summary>
        public static int BEGINNER_RANGE_MIN = -20;
        public static int BEGINNER_RANGE_MAX = -10;
        public static int INTERMEDIATE_RANGE_MIN = -9;
        public static int INTERMEDIATE_RANGE_MAX = 10;
        public static int ADVANCED_RANGE_MIN = 11;
        public static int ADVANCED_RANGE_MAX = 20;

        public enum DifficultySetting
        {
            EASY,
            HARD,
            EXTREME
        }

        public enum MissionChainStatus
        {
            AVAILABLE,
            TIME_REMAINING,
            PREVIOUS_DIFFICULTY,
            UNAVAILABLE
        }

        public enum PerformanceSetting
        {
            LOW,
            MEDIUM,
            HIGH
        }

        public static int NUM_DAILY_MISSIONS = 5;
        public static int MAX_DAILY_EVENT_ATTEMPTS = 5;
        public static int REFILL_EVENT_ATTEMPTS = 25;
        public static int CHARACTER_EVENT_MAX_POINTS = 1000;
        public static int NUM_DAILY_DEALS = 6;
        public static int SPECIAL_DAILY_DEAL_CHANCE = 30;
        public static int SUBSCRIPTION_LENGTH_IN_DAYS = 30;
        public static int STARTER_PACK_AVAILABILITY = 7;

        public static int NUM_PLAYERS = 2;
        /// <summary>
        /// LEVEL_WIDTH and LEVEL_HEIGHT are replaced by Load.
        /// </summary>
        public static Fix64 LEVEL_WIDTH = (Fix64)25;
        public static Fix64 LEVEL_HEIGHT = (Fix64)50;
        public static Fix64 AGGRO_RANGE = (Fix64)5.5;

        /// <summary>
        /// MATCH_TIME, RUSH_MATCH_TIME and MATCH_OVERTIME are all replaced by Load.
        /// </summary>
        public static int MATCH_TIME = 180;
        public static int RUSH_MATCH_TIME = 300;
        public static int MATCH_OVERTIME = 60;

        /// <summary>
        /// MAX_ENERGY, STARTING_ENERGY and ENERGY_REFILL_TIME are replaced by Load.
        /// </summary>
        public static int MAX_ENERGY = 10;
        public static int STARTING_ENERGY = 5;

        public static int ENERGY_REFILL_TIME = 2; // In seconds

        /// <summary>
        /// The value is converted from the double 0.1 into Fix64, so it holds the nearest
        /// fixed-point value rather than exactly one tenth. Load replaces it.
        /// </summary>
        public static Fix64 LOGIC_TICK_DELAY_SECONDS = (Fix64)0.1;
        public static Fix64 ENTRY_TIME = (Fix64)2;
        public static Fix64 WAVE_DELAY = (Fix64)0;
        public static Fix64 SPAWN_INTRO_TIME = (Fix64)1;
        public static Fix64 SPAWN_INTRO_TIME_VARIANCE = (Fix64)0.05;
        public static Fix64 ENEMY_MIN_SPAWN_Y_SWARM = (Fix64)20;
        public static Fix64 ENEMY_MAX_SPAWN_Y_SWARM = (Fix64)(-20);
        public static Fix64 AI_DEFAULT_CARD_COOLDOWN = (Fix64)1;
        public static Fix64 AI_ACTION_INVALID_TIMELIMIT = (Fix64)0.5;
        public static Fix64 PAUSE_FOR_SKILL_TIME_LIMIT = (Fix64)5;
        public static Fix64 LOWPASS_EASE_IN_TIME = (Fix64)1;
        public static Fix64 LOWPASS_SKILLPAUSE_FREQUENCY = (Fix64)4000;
        public static Fix64 LOWPASS_DEFAULT_FREQUENCY = (Fix64)22000;
        public static int SOUND_PITCH_VARIANCE = 10;
        public static Fix64 SCREENSHAKE_FADE_IN = (Fix64)0.05;
        public static Fix64 SCREENSHAKE_FADE_OUT = (Fix64)0.35;
        public static Fix64 SUPER_FADE_IN = (Fix64)0.15;
        public static Fix64 SUPER_FADE_OUT = (Fix64)0.15;
        public static Fix64 SUPER_MAKEUP_GAIN = (Fix64)(-6.0);
        public static Fix64 SUPER_MAKEUP_GAIN_MUSIC = (Fix64)(-6.0);
        public static Fix64 LEVEL_INTRO_TIME = (Fix64)3;
        public static Fix64 HOLO_INTRO_TIME = (Fix64)3;

        /// <summary>
        /// MAX_ANIMATIONS_PER_ATTACK is replaced by Load. The other values in this group keep their
        /// defaults.
        /// </summary>
        public static int MAX_ANIMATIONS_PER_ATTACK = 4;
        public static int NUM_HP_SEGMENTS = 4;
        public static Fix64 DAMAGE_TAKEN_VISUAL_DURATION = (Fix64)0.65;
        public static Fix64 DAMAGE_TAKEN_ALPHA_MODIFIER = (Fix64)0.35;
        public static Fix64 DAMAGE_TAKEN_PHASE_MODIFIER = (Fix64)1;
        public static Fix64 BUILDING_PLACEMENT_SPREAD = (Fix64)3;
        public static Fix64 COLLISION_PUSH_AMOUNT = (Fix64)0.25;
        /// <summary>
        /// DROPZONE_OFFSET is replaced by Load.
        /// </summary>
        public static Fix64 DROPZONE_OFFSET = (Fix64)5;
        /// <summary>
        /// This is a float, unlike the Fix64 values around it.
        /// </summary>
        public static float BOSS_HEALTH_MOD = 5;

        // Status Effects movement adjustments
        public static Fix64 SLOW_MOVEMENT_MOD = (Fix64)0.8f;
        public static Fix64 SPEED_MOVEMENT_MOD = (Fix64)1.5;
        /// <summary>
        /// Literals with an f suffix are single-precision floats before the Fix64 cast, so the
        /// stored value is the float's nearest fixed-point neighbour.
        /// </summary>
        public static Fix64 CHILL_SPEED_MOD = (Fix64)0.90f;
        public static Fix64 KNOCKBACK_DISTANCE = (Fix64)4;
        public static Fix64 POISON_MOVEMENT_MOD = (Fix64)0.30f;
        public static Fix64 POISON_ATTACK_MOD = (Fix64)1.5f;
        public static Fix64 DAMAGE_BUFF_MOVEMENT_MOD = (Fix64)2f;
        public static Fix64 DAMAGE_BUFF_ATTACK_MOD = (Fix64)0.5f;
        public static Fix64 DAMAGE_DEBUFF_ATTACK_MOD = (Fix64)(-0.5f);
        public static Fix64 DAMAGE_OVER_TIME_BASE = (Fix64)10;
        public static Fix64 BURNING_DAMAGE_BASE = (Fix64)10;
        public static Fix64 CHARGE_SPEED_BUFF_AMOUNT = (Fix64)0.2;

        public static Fix64 SUPER_ATTACK_COOLDOWN = (Fix64)30f;
        public static Fix64 SUPER_ASSASSIN_MECHANIC_RADIUS = (Fix64)8f;

        /// <summary>
        /// SHOW_DEBUG is replaced by Load.
        /// </summary>
        public static bool SHOW_DEBUG = true;
        public static float RETICLE_OFFSET = 1.4f;

        public static int MAX_WOODEN_CRATES = 20;

        public static int EVENTS_TAB_UNLOCK = 3;
        public static int ARENA_TAB_UNLOCK = 5;
        public static int LEADER_BONUS_ACTIVATION_LEVEL = 10;
        public static int DAILY_GOALS_TAB_UNLOCK = 6;
        public static int DEPLOY_BONUS_ACTIVATION_LEVEL = 5;
        public static int TRICERACHOPS_UNLOCK_TUTORIAL_ID = 14;

        /// <summary>
        /// Level and rarity multipliers are stored as Fix64 values, for example 1.10 and 1.50.
        /// </summary>
        public static Fix64 LEVEL_UPGRADE_DAMAGE_MULT = (Fix64)1.10;
        public static Fix64 LEVEL_UPGRADE_HEALTH_MULT = (Fix64)1.10;
        public static Fix64 LEVEL_UPGRADE_DAMAGE_DEBUFF_MOD = (Fix64)0.01;
        public static Fix64 LEVEL_UPGRADE_DAMAGE_BUFF_MOD = (Fix64)0.01;
        public static Fix64 LEVEL_UPGRADE_MOVEMENT_SPEED_MOD = (Fix64)0.01;
        public static Fix64 DURATION_INC = (Fix64)0.5;

        public static Fix64 RARITY_UPGRADE_DAMAGE_MULT = (Fix64)1.50;
        public static Fix64 RARIRY_UPGRADE_HEALTH_MULT = (Fix64)1.50;
        public static Fix64 RARIRY_UPGRADE_ARMOR_COUNT = (Fix64)1;

        /// <summary>
        /// The keys listed here decide which speeds Load refreshes. Load writes a value only for
        /// these keys, reading each one from data.unitSpeeds, so the loaded data must supply every
        /// key listed here. Keys that appear only in the loaded data are ignored.
        /// </summary>
        public static Dictionary<UnitSpeed, Fix64> unitSpeeds = new Dictionary<UnitSpeed, Fix64> {
            {UnitSpeed.STATIC, (Fix64)0},
            {UnitSpeed.SLOW, (Fix64)2},
            {UnitSpeed.MEDIUM, (Fix64)3},
            {UnitSpeed.FAST, (Fix64)4},
            {UnitSpeed.VERY_FAST, (Fix64)5},
            {UnitSpeed.PROJECTILE_FAST, (Fix64)20},
            {UnitSpeed.MISSILE_FAST, (Fix64)35},
            {UnitSpeed.CUTSCENE_SPEED, (Fix64)45},
            {UnitSpeed.LIGHT_SPEED, (Fix64)60},
            {UnitSpeed.LUDICROUS_SPEED, (Fix64)90}
        };
        public static Fix64 ATTACK_RANGE_LONG = (Fix64)12;
        public static Fix64 ATTACK_RANGE_MEDIUM = (Fix64)11;
        public static Fix64 ATTACK_RANGE_SHORT = (Fix64)9;
        public static Fix64 ATTACK_RANGE_MELEE = (Fix64)6;

        public static Fix64 ATTACK_SPEED_SLOW = (Fix64)1.5;
        public static Fix64 ATTACK_SPEED_MEDIUM = (Fix64)1.4;
        public static Fix64 ATTACK_SPEED_FAST = (Fix64)1;

        public static Fix64 SPELL_RADIUS_LARGE = (Fix64)9;
        public static Fix64 SPELL_RADIUS_MED = (Fix64)8;
        public static Fix64 SPELL_RADIUS_SMALL = (Fix64)6;

        /// <summary>
        /// GetCardsRequired and GetLevelUpgradeCurrencyCost return -1 for any level at or above
        /// this value. Because of that, the level-40 row of upgradeCardCost is never read through
        /// those helpers.
        /// </summary>
        public static int MAX_CARD_LEVEL = 40;

        //Level, Crimson, Platinum
        public static Dictionary<int, int[]> upgradeCardCost = new Dictionary<int, int[]>{
            {1, new int[] { 5, 30 }},
            {2, new int[] { 10, 60 }},
            {3, new int[] { 20, 110 }},
            {4, new int[] { 30, 170 }},
            {5, new int[] { 40, 250 }},
            {6, new int[] { 60, 350 }},
            {7, new int[] { 80, 470 }},
            {8, new int[] { 100, 600 }},
            {9, new int[] { 120, 750 }},
            {10, new int[] { 140, 920 }},
            {11, new int[] { 160, 1600 }},
            {12, new int[] { 180, 1800 }},
            {13, new int[] { 220, 2100 }},
            {14, new int[] { 260, 2300 }},
            {15, new int[] { 300, 2600 }},
            {16, new int[] { 340, 2900 }},
            {17, new int[] { 380, 3200 }},
            {18, new int[] { 420, 3500 }},
            {19, new int[] { 460, 3800 }},
            {20, new int[] { 500, 4100 }},
            {21, new int[] { 560, 6000 }},
            {22, new int[] { 620, 6400 }},
            {23, new int[] { 680, 6800 }},
            {24, new int[] { 740, 7200 }},
            {25, new int[] { 800, 7700 }},
            {26, new int[] { 860, 8100 }},
            {27, new int[] { 920, 8600 }},
            {28, new int[] { 980, 9100 }},
            {29, new int[] { 1040, 9600 }},
            {30, new int[] { 1100, 10100 }},
            {31, new int[] { 1180, 14700 }},
            {32, new int[] { 1260, 15300 }},
            {33, new int[] { 1340, 15900 }},
            {34, new int[] { 1420, 16500 }},
            {35, new int[] { 1500, 17100 }},
            {36, new int[] { 1580, 17700 }},
            {37, new int[] { 1660, 18400 }},
            {38, new int[] { 1740, 19000 }},
            {39, new int[] { 1820, 19700 }},
            {40, new int[] { 1900, 20400 }}
        };

        /// <summary>
        /// GetCharacterTokensRequired indexes this dictionary directly, so asking for a unit that
        /// is not listed throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<UnitName, int> characterTokenRequired = new Dictionary<UnitName, int>{
            {UnitName.DEREK_A1, 0},
            {UnitName.DALLENIA_A1, 0},
            {UnitName.DR_DYNAMO_A1, 0},
            {UnitName.TRICERACHOPS_A1, 5},
            {UnitName.DREADASAURUS_A1, 60},
            {UnitName.ERIN_KINGSTON_A1, 30},
            {UnitName.MAX_MAXIMUS_A1, 100},
            {UnitName.GENERAL_CASEY_A1, 60},
            {UnitName.TERROROPTERX_A1, 30},
            {UnitName.SQUIDIOUS_A1, 100},
            {UnitName.DALLENIA_A2, 100},
            {UnitName.DEREK_A2, 60}
        };

        //Awesome, Epic, Mega Epic
        public static Dictionary<Rarity, int> advancementTokensRequired = new Dictionary<Rarity, int>{
            {Rarity.AWESOME, 25},
            {Rarity.EPIC, 50},
            {Rarity.MEGA_EPIC, 100}
        };

        /// <summary>
        /// The keys run from 1 to 7. Each of the first six days holds one DailyBonus, and day 7
        /// holds three, one for each reward type used above.
        /// </summary>
        public static Dictionary<int, List<DailyBonus>> dailyBonuses = new Dictionary<int, List<DailyBonus>>
        {
            {1, new List<DailyBonus>{new DailyBonus(RewardType.ADVANCEMENT_TOKENS, .25f, 2)}},
            {2, new List<DailyBonus>{new DailyBonus(RewardType.GOLD, .25f, 2)}},
            {3, new List<DailyBonus>{new DailyBonus(RewardType.CHARACTER_TOKEN, .25f, 2)}},
            {4, new List<DailyBonus>{new DailyBonus(RewardType.ADVANCEMENT_TOKENS, .25f, 2)}},
            {5, new List<DailyBonus>{new DailyBonus(RewardType.GOLD, .25f, 2)}},
            {6, new List<DailyBonus>{new DailyBonus(RewardType.CHARACTER_TOKEN, .25f, 2)}},
            {7, new List<DailyBonus>{new DailyBonus(RewardType.GOLD, .25f, 2),
                                    new DailyBonus(RewardType.ADVANCEMENT_TOKENS, .25f, 2),
                                    new DailyBonus(RewardType.CHARACTER_TOKEN, .25f, 2)}}
        };

        public static int MAX_ARMOUR = 8;
        public static int NUM_LEADERS = 3;
        /// <summary>
        /// Each key from 1 to 39 maps to a two-element array. There is no entry for 40 or above,
        /// and indexing a missing key throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<int, int[]> ExperiencePoints = new Dictionary<int, int[]>
        {
            {1, new int[] { 70, 70} },
            {2, new int[] { 130, 200} },
            {3, new int[] { 200, 400} },
            {4, new int[] { 270, 670} },
            {5, new int[] { 340, 1010} },
            {6, new int[] { 400, 1410} },
            {7, new int[] { 600, 2410} },
            {8, new int[] { 1100, 3510} },
            {9, new int[] { 1200, 4710} },
            {10, new int[] { 1300, 6010} },
            {11, new int[] { 1400, 7410} },
            {12, new int[] { 2700, 10110} },
            {13, new int[] { 2900, 13010} },
            {14, new int[] { 3000, 16010} },
            {15, new int[] { 6100, 22110} },
            {16, new int[] { 6300, 28410} },
            {17, new int[] { 9700, 38110} },
            {18, new int[] { 10000, 48110} },
            {19, new int[] { 14200, 62310} },
            {20, new int[] { 14500, 76810} },
            {21, new int[] { 19500, 96310} },
            {22, new int[] { 19900, 116210} },
            {23, new int[] { 25700, 141910} },
            {24, new int[] { 26100, 168010} },
            {25, new int[] { 32700, 200710} },
            {26, new int[] { 33200, 233910} },
            {27, new int[] { 73100, 307010} },
            {28, new int[] { 78600, 385610} },
            {29, new int[] { 84300, 469910} },
            {30, new int[] { 135000, 604910} },

            {31, new int[] { 144000, 748910} },
            {32, new int[] { 154000, 902910} },
            {33, new int[] { 164000, 1066910} },
            {34, new int[] { 174000, 1240910} },
            {35, new int[] { 245000, 1485910} },
            {36, new int[] { 259000, 1744910} },
            {37, new int[] { 274000, 2018910} },
            {38, new int[] { 361000, 2379910} },
            {39, new int[] { 381000, 2760910} }

        };

        /// <summary>
        /// GetCharacterEventPoints reads this table and returns 0 for any index not listed.
        /// </summary>
        public static Dictionary<int, int> characterEventPoints = new Dictionary<int, int>
        {
            {0, 100},
            {1, 200},
            {2, 15},
            {3, 20},
            {4, 30}
        };

        /// <summary>
        /// The chances are floats between 0 and 1, each paired with the matching BONUS_TECH reward
        /// count below.
        /// </summary>
        public static float BONUS_TECH_AWESOME_CHANCE = 0.2f;
        public static float BONUS_TECH_EPIC_CHANCE = 0.1f;
        public static float BONUS_TECH_MEGA_EPIC_CHANCE = 0.05f;

        public static int BONUS_TECH_AWESOME_REWARD = 5;
        public static int BONUS_TECH_EPIC_REWARD = 20;
        public static int BONUS_TECH_MEGA_EPIC_REWARD = 50;

        // Crate Data
        public static List<CrateType> lockedCrates = new List<CrateType>{
            CrateType.BASIC, CrateType.BASIC, CrateType.COMMON, CrateType.BASIC, CrateType.BASIC, CrateType.BASIC,
            CrateType.COMMON, CrateType.BASIC, CrateType.BASIC, CrateType.BASIC, CrateType.BASIC, CrateType.EPIC,
            CrateType.BASIC, CrateType.BASIC, CrateType.COMMON, CrateType.BASIC, CrateType.BASIC, CrateType.BASIC,
            CrateType.COMMON, CrateType.BASIC, CrateType.BASIC, CrateType.BASIC, CrateType.BASIC, CrateType.COMMON,
            CrateType.BASIC, CrateType.AWESOME, CrateType.BASIC, CrateType.BASIC, CrateType.BASIC, CrateType.BASIC,
            CrateType.COMMON, CrateType.BASIC, CrateType.BASIC, CrateType.BASIC, CrateType.BASIC, CrateType.COMMON,
            CrateType.BASIC, CrateType.BASIC, CrateType.MEGA_EPIC, CrateType.BASIC
        };

        // Level Layout
        public static Fix64 LEVEL_LAYOUT_SECTION_WIDTH = (Fix64)75;

        /// <summary>
        /// HAND_SIZE is replaced by Load.
        /// </summary>
        public static int HAND_SIZE = 4;

        /// <summary>
        /// These three private values are the only inputs to the spawn grid. Load overwrites them
        /// and then calls RebuildSpawnPositions. Static initializers run in text order, so these
        /// must stay above SpawnPositions; moved below it, the initial grid would be built from
        /// zeros.
        /// </summary>
        static Fix64 SPAWN_START_Y = (Fix64)4.7;
        static Fix64 SPAWN_START_X = (Fix64)4.5;
        static Fix64 SPAWN_SPACING_X = (Fix64)8;

        /// <summary>
        /// The grid has 17 rows of three [x, y] pairs, 51 entries in all. Row r sits at y =
        /// SPAWN_START_Y * r for r from -6 to 10, and the three columns sit at START_X - SPACING_X,
        /// START_X and START_X + SPACING_X. With the defaults the columns are -3.5, 4.5 and 12.5,
        /// and index 18 (row 0) is the centre lane.
        /// </summary>
        static Fix64[][] SpawnPositions = new Fix64[][] {
            new Fix64[]{ SPAWN_START_X - SPAWN_SPACING_X, -SPAWN_START_Y * (Fix64)6 },
            new Fix64[]{ SPAWN_START_X, -SPAWN_START_Y * (Fix64)6 },
            new Fix64[]{ SPAWN_START_X + SPAWN_SPACING_X, -SPAWN_START_Y * (Fix64)6 },
            new Fix64[]{ SPAWN_START_X - SPAWN_SPACING_X, -SPAWN_START_Y * (Fix64)5 },
            new Fix64[]{ SPAWN_START_X, -SPAWN_START_Y * (Fix64)5 },
            new Fix64[]{ SPAWN_START_X + SPAWN_SPACING_X, -SPAWN_START_Y * (Fix64)5 },
            new Fix64[]{ SPAWN_START_X - SPAWN_SPACING_X, -SPAWN_START_Y * (Fix64)4 },
            new Fix64[]{ SPAWN_START_X, -SPAWN_START_Y * (Fix64)4 },
            new Fix64[]{ SPAWN_START_X + SPAWN_SPACING_X, -SPAWN_START_Y * (Fix64)4 },
            new Fix64[]{ SPAWN_START_X - SPAWN_SPACING_X, -SPAWN_START_Y * (Fix64)3 },
            new Fix64[]{ SPAWN_START_X, -SPAWN_START_Y * (Fix64)3 },
            new Fix64[]{ SPAWN_START_X + SPAWN_SPACING_X, -SPAWN_START_Y * (Fix64)3 },
            new Fix64[]{ SPAWN_START_X - SPAWN_SPACING_X, -SPAWN_START_Y * (Fix64)2 },
            new Fix64[]{ SPAWN_START_X, -SPAWN_START_Y * (Fix64)2 },
            new Fix64[]{ SPAWN_START_X + SPAWN_SPACING_X, -SPAWN_START_Y * (Fix64)2 },

            new Fix64[]{ SPAWN_START_X - SPAWN_SPACING_X, -SPAWN_START_Y },
            new Fix64[]{ SPAWN_START_X, -SPAWN_START_Y },
            new Fix64[]{ SPAWN_START_X + SPAWN_SPACING_X, -SPAWN_START_Y },

            //center lane
            new Fix64[]{ SPAWN_START_X - SPAWN_SPACING_X, (Fix64)0 },
            new Fix64[]{ SPAWN_START_X, (Fix64)0  },
            new Fix64[]{ SPAWN_START_X + SPAWN_SPACING_X, (Fix64)0  },

            new Fix64[]{ SPAWN_START_X - SPAWN_SPACING_X, SPAWN_START_Y },
            new Fix64[]{ SPAWN_START_X, SPAWN_START_Y },
            new Fix64[]{ SPAWN_START_X + SPAWN_SPACING_X, SPAWN_START_Y },

            new Fix64[]{ SPAWN_START_X - SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)2 },
            new Fix64[]{ SPAWN_START_X, SPAWN_START_Y*(Fix64)2 },
            new Fix64[]{ SPAWN_START_X + SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)2 },

            new Fix64[]{ SPAWN_START_X - SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)3 },
            new Fix64[]{ SPAWN_START_X, SPAWN_START_Y*(Fix64)3 },
            new Fix64[]{ SPAWN_START_X + SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)3 },

            new Fix64[]{ SPAWN_START_X - SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)4 },
            new Fix64[]{ SPAWN_START_X, SPAWN_START_Y*(Fix64)4 },
            new Fix64[]{ SPAWN_START_X + SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)4 },

            new Fix64[]{ SPAWN_START_X - SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)5 },
            new Fix64[]{ SPAWN_START_X, SPAWN_START_Y*(Fix64)5 },
            new Fix64[]{ SPAWN_START_X + SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)5 },
            new Fix64[]{ SPAWN_START_X - SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)6 },
            new Fix64[]{ SPAWN_START_X, SPAWN_START_Y*(Fix64)6 },
            new Fix64[]{ SPAWN_START_X + SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)6 },
            new Fix64[]{ SPAWN_START_X - SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)7 },
            new Fix64[]{ SPAWN_START_X, SPAWN_START_Y*(Fix64)7 },
            new Fix64[]{ SPAWN_START_X + SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)7 },
            new Fix64[]{ SPAWN_START_X - SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)8 },
            new Fix64[]{ SPAWN_START_X, SPAWN_START_Y*(Fix64)8 },
            new Fix64[]{ SPAWN_START_X + SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)8 },
            new Fix64[]{ SPAWN_START_X - SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)9 },
            new Fix64[]{ SPAWN_START_X, SPAWN_START_Y*(Fix64)9 },
            new Fix64[]{ SPAWN_START_X + SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)9 },
            new Fix64[]{ SPAWN_START_X - SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)10 },
            new Fix64[]{ SPAWN_START_X, SPAWN_START_Y*(Fix64)10 },
            new Fix64[]{ SPAWN_START_X + SPAWN_SPACING_X, SPAWN_START_Y*(Fix64)10 }
        };

        /// <summary>
        /// This is a direct dictionary lookup, so a UnitSpeed that has no entry in unitSpeeds
        /// throws KeyNotFoundException.
        /// </summary>
        public static Fix64 GetUnitSpeed(UnitSpeed speed)
        {
            return unitSpeeds[speed];
        }

        /// <summary>
        /// Maps a caller's slot to a grid index by adding 9 and clamping the result into the table.
        /// Slot 0 becomes index 9, which is row -3, left column: (-3.5, -14.1) with the defaults.
        /// Slot 9 becomes index 18, the left centre-lane entry. Any slot below -9 clamps to index
        /// 0, and any slot at or above 42 clamps to the last index, 50. The stored array itself is
        /// returned, not a copy, so writing to it changes the grid until Load rebuilds it.
        /// </summary>
        public static Fix64[] GetSpawnPosition(int startSlot)
        {
            startSlot += 9;
            if (startSlot < 0)
            {
                startSlot = 0;
            }
            else if (startSlot >= SpawnPositions.Length)
            {
                startSlot = SpawnPositions.Length - 1;
            }

            return SpawnPositions[startSlot];
        }

        /// <summary>
        /// Returns 51 with the defaults. RebuildSpawnPositions keeps the same length, so Load does
        /// not change this count.
        /// </summary>
        public static int GetNumberofSpawnPositions()
        {
            return SpawnPositions.Length;
        }

        /// <summary>
        /// Returns the requirement for the rarity one enum value above the one given, using the
        /// numeric value rarity + 1. MEGA_EPIC returns -1 before any lookup is made. If rarity + 1
        /// is not a key in advancementTokensRequired, the lookup throws KeyNotFoundException.
        /// </summary>
        public static int GetAdvancementTokensRequired(Rarity rarity)
        {
            if (rarity == Rarity.MEGA_EPIC)
            {
                return -1;
            }
          
            return advancementTokensRequired[rarity + 1];
        }

        /// <summary>
        /// Returns element 0 of the level's upgradeCardCost row; for example, level 39 gives 1820.
        /// Levels at or above MAX_CARD_LEVEL give -1. A level below 1 has no row, so it throws
        /// KeyNotFoundException.
        /// </summary>
        public static int GetCardsRequired(int level)
        {
            if (level >= GameConstants.MAX_CARD_LEVEL)
            {
                return -1;
            }
            return upgradeCardCost[level][0];
        }

        /// <summary>
        /// Same rules as GetCardsRequired, but reads element 1 of the row; for example, level 10
        /// gives 920.
        /// </summary>
        public static int GetLevelUpgradeCurrencyCost(int level)
        {
            if (level >= GameConstants.MAX_CARD_LEVEL)
            {
                return -1;
            }
            return upgradeCardCost[level][1];
        }

        public static int GetCharacterTokensRequired(UnitName unitId)
        {
            return characterTokenRequired[unitId];
        }

        /// <summary>
        /// Starts from TEAM_BASE_VALUE and adds CardValue for every card of every leader. An empty
        /// list gives 100. One leader holding a single level-10 EPIC leader card gives 100 + (10 *
        /// 2 + 40) = 160. A null list or a null Cards collection throws when the foreach starts.
        /// </summary>
        public static int GetTeamValue(List<ArenaLeaderData> leaders)
        {
            int TEAMVALUE = TEAM_BASE_VALUE;
            foreach (var leader in leaders)
            {
                foreach (var card in leader.Cards)
                {
                   TEAMVALUE += CardValue(card);
                }
            }
            return TEAMVALUE;
        }

        /// <summary>
        /// Level times 2 for a leader card, otherwise times 1, plus a flat bonus for AWESOME, EPIC
        /// or MEGA_EPIC; any other rarity adds nothing. For example, a non-leader level-7 AWESOME
        /// card is worth 7 + 30 = 37.
        /// </summary>
        public static int CardValue(CardData card)
        {
            int cardvalue = card.Level * (card.Leader ? GameConstants.HERO_LEVEL_BONUS : 1);
            if (card.Rarity == Rarity.AWESOME)
            {
                cardvalue += RARITY_BONUS_AWESOME;
            }
            else if (card.Rarity == Rarity.EPIC)
            {
                cardvalue += RARITY_BONUS_EPIC;
            }
            else if (card.Rarity == Rarity.MEGA_EPIC)
            {
                cardvalue += RARITY_BONUS_MEGA_EPIC;
            }
            return cardvalue;
        }

        /// <summary>
        /// ContainsKey guards the lookup, so an unknown index yields 0 instead of throwing.
        /// </summary>
        public static int GetCharacterEventPoints(int idx)
        {
            return characterEventPoints.ContainsKey(idx) ? characterEventPoints[idx] : 0;
        }
        /// <summary>
        /// Recomputes the same layout as the initializer from the current spawn parameters, keeping
        /// the table length. Index i gives row i / 3 - 6 and column i % 3. For example, i = 4 gives
        /// row -5, middle column: (SPAWN_START_X, -5 * SPAWN_START_Y). Both branches of the y
        /// expression equal SPAWN_START_Y * row.
        /// </summary>
        private static void RebuildSpawnPositions()
        {
            var positions = new Fix64[SpawnPositions.Length][];
            for (int i = 0; i < positions.Length; i++)
            {
                int row = i / 3 - 6;
                Fix64 y = row < 0 ? -SPAWN_START_Y * (Fix64)(-row) : SPAWN_START_Y * (Fix64)row;
                int col = i % 3;
                Fix64 x = col == 0 ? SPAWN_START_X - SPAWN_SPACING_X : (col == 1 ? SPAWN_START_X : SPAWN_START_X + SPAWN_SPACING_X);
                positions[i] = new Fix64[] { x, y };
            }
            // The whole table is replaced with a new array, so arrays handed out earlier by
            // GetSpawnPosition keep the values they had before.
            SpawnPositions = positions;
        }

        /// <summary>
        /// Only Load sets this flag, and nothing clears it.
        /// </summary>
        private static bool _loaded = false;

        public static bool loaded()
        {
            return _loaded;
        }

        /// <summary>
        /// The spawn parameters must be assigned before RebuildSpawnPositions runs; otherwise the
        /// grid would use the old values.
        /// </summary>
        public static void Load(GameConstantsData data)
        {
            LEVEL_WIDTH = data.LEVEL_WIDTH;
            LEVEL_HEIGHT = data.LEVEL_HEIGHT;
            MATCH_TIME = data.MATCH_TIME;
            MATCH_OVERTIME = data.MATCH_OVERTIME;
            RUSH_MATCH_TIME = data.RUSH_MATCH_TIME;
            MAX_ENERGY = data.MAX_ENERGY;
            STARTING_ENERGY = data.STARTING_ENERGY;
            ENERGY_REFILL_TIME = data.ENERGY_REFILL_TIME;
            LOGIC_TICK_DELAY_SECONDS = data.LOGIC_TICK_DELAY_SECONDS;
            MAX_ANIMATIONS_PER_ATTACK = data.MAX_ANIMATIONS_PER_ATTACK;
            DROPZONE_OFFSET = data.DROPZONE_OFFSET;
            SHOW_DEBUG = data.SHOW_DEBUG;
            HAND_SIZE = data.HAND_SIZE;
            SPAWN_START_Y = data.SPAWN_START_Y;
            SPAWN_START_X = data.SPAWN_START_X;
            SPAWN_SPACING_X = data.SPAWN_SPACING_X;
            RebuildSpawnPositions();

            // The keys are copied into a list first, so the loop writes to unitSpeeds without
            // enumerating its live key collection.
            var keys = new List<UnitSpeed>(unitSpeeds.Keys);
            foreach (var key in keys)
            {
                unitSpeeds[key] = data.unitSpeeds[key];
            }

            // The flag is set last. If a missing speed key throws partway through, the flag stays
            // false, but every field assigned before that point has already been overwritten.
            _loaded = true;
        }
    }
}
