namespace DalleNia.Shared
{
    using System;

    [Serializable]
    public class RewardAmount
    {
        public int baseAmount;
        public int bonusAmount;
        public Rarity bonusRarity;

        public RewardAmount()
        {
        }

        public RewardAmount(int baseAmount, int bonusAmount = 0)
        {
            this.baseAmount = baseAmount;
            this.bonusAmount = bonusAmount;
        }

        public int totalRewards()
        {
            return baseAmount + bonusAmount;
        }
    }
}
