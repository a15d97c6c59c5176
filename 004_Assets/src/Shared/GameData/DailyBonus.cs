/*
 * Plain holder for a bonus: its reward type, a bonus percentage and an amount, all set by the
 * constructor.
 */
namespace DalleNia.Shared
{
    public class DailyBonus
    {
        public RewardType type;
        public float bonusPct;
        public int amount;

        public DailyBonus(RewardType t, float pct, int amt)
        {
            this.type = t;
            bonusPct = pct;
            amount = amt;
        }
    }
}
