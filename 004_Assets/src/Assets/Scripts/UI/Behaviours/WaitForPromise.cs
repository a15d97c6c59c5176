using RSG;
using UnityEngine;

namespace DalleNia.UI
{
    public class WaitForPromise : CustomYieldInstruction
    {
        private bool settled;

        public WaitForPromise(IPromise promise)
        {
            promise.Then(() => settled = true).Catch(ex => settled = true);
        }

        public override bool keepWaiting
        {
            get { return !settled; }
        }
    }
}
