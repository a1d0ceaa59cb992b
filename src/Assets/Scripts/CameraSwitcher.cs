/*
 * Keeps one camera of a set shown at a time, pairing each camera with a UI button and with two key
 * bindings (main and keypad) that select it. Start shows camera 0 and disables its button. Update
 * polls the keys each frame unless a text input field has focus, and SwitchCamera swaps the active
 * camera and button states and records the new index. The cameras, buttons and key arrays are
 * parallel by index, so entry i of each must refer to the same camera.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class CameraSwitcher : MonoBehaviour
{
    public Camera[] cameras;
    public Button[] cameraButtons;
    public KeyCode[] cameraKeys;
    public KeyCode[] keypadKeys;
    /// <summary>
    /// Expected to start at 0, matching the camera InitializeCameras shows; ObjectSpawner reads it
    /// to pick the camera it raycasts through.
    /// </summary>
    public int currentCameraIndex;

    void Start()
    {
        InitializeCameras();
    }

    private void Update()
    {
        if (IsUserTypingInUI())
        {
            return;
        }

        // keypadKeys is read with the same index, so it must be at least as long as cameraKeys.
        for (int i = 0; i < cameraKeys.Length; i++)
        {
            if (Input.GetKeyDown(cameraKeys[i]) || Input.GetKeyDown(keypadKeys[i]))
            {
                SwitchCamera(i);
            }
        }
    }

    private void InitializeCameras()
    {
        for (int i = 0; i < cameras.Length; i++)
        {
            bool isActive = (i == 0);
            cameras[i].gameObject.SetActive(isActive);
            // A button is interactable exactly when its camera is hidden, so the shown camera's
            // button cannot be pressed.
            cameraButtons[i].interactable = !isActive;
        }
    }

    public void SwitchCamera(int newIndex)
    {
        // Selecting the camera already shown changes nothing.
        if (newIndex != currentCameraIndex)
        {
            cameras[currentCameraIndex].gameObject.SetActive(false);
            cameras[newIndex].gameObject.SetActive(true);

            cameraButtons[currentCameraIndex].interactable = true;
            cameraButtons[newIndex].interactable = false;

            currentCameraIndex = newIndex;
        }
    }

    private bool IsUserTypingInUI()
    {
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
        {
            GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
            // Both legacy and TextMeshPro fields are checked, so typing digits into fields such as
            // ObjectSpawner's diameter input doesn't also switch cameras.
            return selectedObject.GetComponent<InputField>() != null || selectedObject.GetComponent<TMP_InputField>() != null;
        }

        return false;
    }
}
