/*
 * Captures and restores camera poses from the inspector. SaveCamera snapshots the assigned
 * camera's local position, local rotation, field of view and projection mode into a new list
 * entry. Each entry can later push those values back onto its camera with Apply, or refresh itself
 * from the camera with UpdateFromCamera. Both paths share the static snapshot helper.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.U2D;

public class CameraInfoRecorder : MonoBehaviour
{
    [ShowInInspector]
    public Camera targetCamera;

    [ShowInInspector]
    public List<CameraInfo> cameraInfo = new List<CameraInfo>();

    [ShowInInspector]
    public  void SaveCamera()
    {
        var c = GetCurrentCameraInfo(targetCamera);
        cameraInfo.Add(c);
    }

    /// <summary>
    /// Builds a detached snapshot and keeps the camera reference, so the entry knows which camera
    /// Apply should restore.
    /// </summary>
    public static CameraInfo GetCurrentCameraInfo(Camera targetCamera)
    {
        var c = new CameraInfo();
        c.targetCamera = targetCamera;
        c.localPosition = targetCamera.transform.localPosition;
        c.localRotation = targetCamera.transform.localRotation;
        c.fieldOfView = targetCamera.fieldOfView;
        c.orthographic = targetCamera.orthographic;
        return c;
    }

    [Serializable]
    public class CameraInfo
    {
        public string name;
        public Camera targetCamera;

        public Vector3 localPosition;
        public Quaternion localRotation;
        public bool orthographic;
        public float fieldOfView;
        
        [ShowInInspector]
        public void Apply()
        {
            targetCamera.transform.localPosition = localPosition; 
            targetCamera.transform.localRotation = localRotation;
            targetCamera.fieldOfView = fieldOfView;
            targetCamera.orthographic = orthographic;
        }
        
        [ShowInInspector]
        public void UpdateFromCamera()
        {
            var c = GetCurrentCameraInfo(targetCamera);
            localPosition = c.localPosition;
            localRotation = c.localRotation;
            orthographic = c.orthographic;
            fieldOfView = c.fieldOfView;
        }

        /// <summary>
        /// The entry's label serves as its text form; the pose values are not included.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }
}
