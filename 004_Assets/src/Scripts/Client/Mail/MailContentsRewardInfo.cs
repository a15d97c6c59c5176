namespace DalleNia
{
    [System.Serializable]
    public class MailContentsRewardInfo
    {
        public int rewardId = -1;
        public int crateId = -1;
        public int eventId = -1;
        public int stack;

        public MailContentsRewardInfo()
        {
        }

        public MailContentsRewardInfo(int crateId)
        {
            this.crateId = crateId;
        }

        public MailContentsRewardInfo(int rewardId, int stack)
        {
            this.rewardId = rewardId;
            this.stack = stack;
        }
    }
}
