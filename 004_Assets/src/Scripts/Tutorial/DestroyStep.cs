/*
 * After delay seconds, finds an active scene object named targetName and destroys it. It then
 * clears activating and, unless waiting, sends GenericTutorialEvent, so activating stays true for
 * the whole delay.
 */
using DalleNia.Events;
using GameFramework;
using Fluid;

namespace DalleNia.Tutorial
{
    public class DestroyStep : TutorialStep
    {
        public string targetName;
        public float delay;

        protected override void Activate()
        {
            TutorialManager.Instance.WaitForSecs(delay).Then(() =>
            {
                var go = UnityEngine.GameObject.Find(targetName);

                UnityEngine.GameObject.Destroy(go);

                activating = false;
                if (!wait)
                {
                    EventManager.Instance.Send(new GenericTutorialEvent());
                }
            }).Done();
        }
    }
}
