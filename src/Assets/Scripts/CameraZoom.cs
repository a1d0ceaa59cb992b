/*
 * Zooms the attached camera with the mouse wheel, lowering orthographic size or field of view as
 * the wheel scrolls forward, and keeping the result between minZoom and maxZoom.
 */
using UnityEngine;

public class CameraZoom : MonoBehaviour
{
    [SerializeField]
    private float zoomSpeed = 10f;
    [SerializeField]
    private float minZoom = 20f;
    [SerializeField]
    private float maxZoom = 60f;
    private Camera cam;

    void Start()
    {
        cam = GetComponent<Camera>();
    }

    void Update()
    {
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if (scroll != 0f)
        {
            if (cam.orthographic)
            {
                // Adjust orthographic size
                cam.orthographicSize -= scroll * zoomSpeed;
                // Example: scroll 0.1 with zoomSpeed 10 lowers the size by 1; the same 20–60 range
                // is used for both projection modes.
                cam.orthographicSize = Mathf.Clamp(cam.orthographicSize, minZoom, maxZoom);
            }
            else
            {
                // Adjust field of view
                cam.fieldOfView -= scroll * zoomSpeed;
                cam.fieldOfView = Mathf.Clamp(cam.fieldOfView, minZoom, maxZoom);
            }
        }
    }
}
