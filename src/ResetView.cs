/*
 * Recenters a seated view by turning and moving the main camera's parent so the camera ends up
 * with zero yaw at the origin. Start runs it at the end of the first frame and again after one
 * second, and InputManager can also start CallRecenter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ResetView : MonoBehaviour 
{

    private Transform mainCamera;
    private Transform cameraRig;

    private void Start()
    {
        StartCoroutine(CallRecenter());
        StartCoroutine(CallRecenterAfterSec(1));
    }

    public IEnumerator CallRecenter()
    {
        Debug.Log("Recenter view called");
        yield return new WaitForEndOfFrame();
        ResetSeatedPos();
    }
    
    public IEnumerator CallRecenterAfterSec(float sec)
    {
        Debug.Log("Recenter view called after " + sec + " seconds");
        yield return new WaitForSeconds(sec);
        Debug.Log("Recenter view called");
        ResetSeatedPos();
    }

    private void ResetSeatedPos() 
    {
        mainCamera = Camera.main != null ? Camera.main.transform : null;
        cameraRig = mainCamera != null ? mainCamera.parent : null;

        if (mainCamera != null && cameraRig != null)
        {
            float rotationAngle = mainCamera.rotation.eulerAngles.y;
            cameraRig.Rotate(0f, -rotationAngle, 0f);
            Vector3 cameraOffsetFromTrackingSpace = mainCamera.position - cameraRig.position;
            // Rotating first matters because turning the rig moves the camera. With the camera at
            // (1, 1.2, 2) and the rig at the origin, the rig moves to (-1, -1.2, -2), placing the
            // camera at the origin, height included.
            cameraRig.position = -cameraOffsetFromTrackingSpace;
            Debug.Log("Seat recentered!");
        }

        else
        {
            Debug.Log("Error: SteamVR objects not found!");
        }

    }

}
