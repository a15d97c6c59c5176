/*
 * Tiered achievement progress. amountTotal holds one threshold per tier, tier indexes into that
 * array, and completed records whether amountCompleted reaches the current threshold. Collecting
 * the reward advances to the next tier and re-checks completion against the new threshold; on the
 * last tier the achievement simply stays collected. WaitingForCollection reports true only when
 * the achievement is completed, active and not yet collected.
 */
namespace DalleNia.Shared
{
    using Newtonsoft.Json;

    public class Achievement
    {
        [JsonProperty("achievement_id")]
        public int achievementID { get; private set; }

        [JsonProperty("ability_id")]
        public int abilityID { get; private set; }

        [JsonProperty("amount_completed")]
        public int amountCompleted { get; private set; }

        [JsonProperty("amount_total")]
        public int[] amountTotal { get; private set; }

        [JsonProperty("tier")]
        public int tier { get; private set; }

        [JsonProperty("active")]
        public bool active { get; private set; }

        [JsonProperty("completed")]
        public bool completed { get; private set; }

        [JsonProperty("collected")]
        public bool collected { get; private set; }

        [JsonProperty("achievement_type")]
        public int achievementType;

        /// <summary>
        /// Both constructors require amountTotal to hold at least one threshold, because tier 0 is
        /// read at once and an empty array throws.
        /// </summary>
        public Achievement(int achievementID, int[] amountTotal, int achievementType, int abilityID = 0)
        {
            this.achievementID = achievementID;
            amountCompleted = 0;
            this.amountTotal = amountTotal;
            active = false;
            collected = false;
            tier = 0;
            this.achievementType = achievementType;
            this.abilityID = abilityID;

            if (amountCompleted >= amountTotal[tier])
            {
                completed = true;
            }
        }

        /// <summary>
        /// Restores saved progress, but it always starts at tier 0 and derives completed from tier
        /// 0's threshold, since tier and completed are not constructor parameters.
        /// </summary>
        [JsonConstructor]
        public Achievement(int achievementID, int amountCompleted, int[] amountTotal, int achievementType, int abilityID, bool collected, bool active)
        {
            this.achievementID = achievementID;
            this.amountCompleted = amountCompleted;
            this.amountTotal = amountTotal;
            this.active = active;
            this.collected = collected;
            this.achievementType = achievementType;
            this.abilityID = abilityID;

            tier = 0;

            if (amountCompleted >= amountTotal[tier])
            {
                completed = true;
            }
        }

        public void ResetAchievement()
        {
            amountCompleted = 0;
            active = false;
            collected = false;
            tier = 0;
            completed = false;
        }

        public void SetAmountCompleted(int newAmountCompleted)
        {
            amountCompleted = newAmountCompleted;
            completed = amountCompleted >= amountTotal[tier];
        }

        public void SetActive(bool active)
        {
            this.active = active;
        }

        /// <summary>
        /// Replaces the thresholds without re-evaluating completed; the next call to
        /// SetAmountCompleted does that.
        /// </summary>
        public void SetAmountTotal(int[] amountTotal)
        {
            this.amountTotal = amountTotal;
        }

        /// <summary>
        /// Example with thresholds {10, 25, 50}, 30 done and tier 0. Collect moves to tier 1 and
        /// completed stays true because 30 &gt;= 25, so the achievement waits for collection again.
        /// The next Collect moves to tier 2 and clears completed because 30 &lt; 50.
        /// </summary>
        public void Collect()
        {
            if (!collected)
            {
                collected = true;
                if (tier < amountTotal.Length - 1)
                {
                    ++tier;
                    collected = false;
                    if (amountCompleted < amountTotal[tier])
                    {
                        completed = false;
                    }
                }
            }
        }

        public bool WaitingForCollection()
        {
            return completed && !collected && active;
        }
    }
}
