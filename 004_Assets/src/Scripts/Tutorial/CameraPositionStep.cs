/*
 * Moves the main camera's CameraController to the configured position. Unless the step waits, it
 * then sends a GenericTutorialEvent straight away.
 */
using static CameraController;

namespace DalleNia.Tutorial
{
    public class CameraPositionStep : TutorialStep
    {
        public CameraPositions cameraPosition;

        protected override void Activate()
        {
            UnityEngine.Camera.main.GetComponent<CameraController>().SetState(cameraPosition);
            activating = false;
            if (!wait)
            {
                EventManager.Instance.Send(new GenericTutorialEvent());
            }
        }
    }
}
