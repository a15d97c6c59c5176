using System.Collections.Generic;

namespace DalleNia
{
    [System.Serializable]
    public class MailContents
    {
        public string Text;
        public List<MailContentsRewardInfo> Items;
        public bool Collected;
    }
}
