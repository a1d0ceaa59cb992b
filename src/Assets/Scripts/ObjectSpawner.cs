/*
 * Lets the user place objects by clicking on a surface tagged SpawnArea. Each frame, a ray from
 * the mouse through the camera selected in cameraSwitcher positions a preview, and a left click
 * instantiates prefabToSpawn at the hit point; both use the shared scale on their first child.
 * Scale comes from the diameter and height fields, in hundredths of a unit, or from named presets.
 * Presets live in a dictionary, are persisted in PlayerPrefs and are listed in a dropdown.
 * Placement is blocked while objectDetection reports any object, and DestroyAllLivingObjects
 * removes tagged objects together with their detection entries.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using TMPro;

public class ObjectSpawner : MonoBehaviour
{
    public GameObject prefabToSpawn;
    public GameObject previewPrefab; // Reference to a semi-transparent preview object
    public ObjectDetection objectDetection;
    /// <summary>
    /// x and z hold the diameter and y the height, each as the field value divided by 100; the
    /// default 0.5 shows as 50.
    /// </summary>
    public Vector3 scale = new Vector3(0.5f, 0.05f, 0.5f);
    public TMP_InputField diameter;
    public TMP_InputField height;
    public TMP_Dropdown settingsDropdown;
    public TMP_InputField settingsNameInput; // Input for saving new settings
    public CameraSwitcher cameraSwitcher;

    private GameObject currentPreview; // The instantiated preview object
    private Dictionary<string, Vector3> savedSettings = new Dictionary<string, Vector3>(); // Stores scales

    void Start()
    {
        // Initialize preview
        currentPreview = Instantiate(previewPrefab);
        // Scale is applied to child 0, not the root, so both prefabs need at least one child.
        currentPreview.transform.GetChild(0).transform.localScale = scale;
        currentPreview.SetActive(false);

        diameter.text = (scale.x * 100).ToString();
        // onEndEdit fires when editing is committed, not on each keystroke.
        diameter.onEndEdit.AddListener(OnDiameterChanged);

        height.text = (scale.y * 100).ToString();
        height.onEndEdit.AddListener(OnHeightChanged);

        // Load saved settings
        LoadSettings();
        PopulateDropdown();

        if (savedSettings.Count > 0)
        {
            // Applies the first dropdown entry, which after PopulateDropdown's reversal is the
            // last key in the dictionary's enumeration.
            ApplySelectedSettings(0);
            settingsDropdown.value = 0;
        }

        // Registered after the initial selection, so setting the value above does not apply the
        // preset a second time.
        settingsDropdown.onValueChanged.AddListener(ApplySelectedSettings);
    }

    private void OnDiameterChanged(string newDiameter)
    {
        // Example: entering 30 sets x and z to 0.3. On a parse failure, scale keeps its previous
        // value.
        if (float.TryParse(newDiameter, out float r))
        {
            scale.x = r / 100;
            scale.z = r / 100;
        }
        else
        {
            Debug.LogError("Invalid diameter.");
        }
    }

    private void OnHeightChanged(string newHeight)
    {
        if (float.TryParse(newHeight, out float h))
        {
            scale.y = h / 100;
        }
        else
        {
            Debug.LogError("Invalid height.");
        }
    }

    void Update()
    {
        RaycastHit hit;
        // The ray follows whichever camera is shown; the preview also hides while the detection
        // list is non-empty.
        if (Physics.Raycast(cameraSwitcher.cameras[cameraSwitcher.currentCameraIndex].ScreenPointToRay(Input.mousePosition), out hit) && objectDetection.Objects.Count == 0)
        {
            // Check if the detection area is hit
            if (hit.collider.CompareTag("SpawnArea"))
            {
                // Show the preview and position it at the detection point
                currentPreview.SetActive(true);
                // Only the preview root moves; its child keeps the scale set below.
                currentPreview.transform.position = hit.point;

                // Allow spawning on mouse click
                if (Input.GetMouseButtonDown(0))
                {
                    // GetMouseButtonDown is true only on the frame of the press, so each click
                    // spawns one object.
                    SpawnObject(hit);
                }
            }
            else
            {
                // Hide the preview if not over the detection area
                currentPreview.SetActive(false);
            }
        }
        else
        {
            // Hide the preview if no hit
            currentPreview.SetActive(false);
        }

        // update preview dimensions
        if (currentPreview.transform.GetChild(0).transform.localScale != scale)
        {
            // Resyncs every frame so edits from the input fields show on the preview at once; the
            // comparison skips assignments when nothing changed.
            currentPreview.transform.GetChild(0).transform.localScale = scale;
        }
    }

    private void SpawnObject(RaycastHit hit)
    {
        GameObject obj = Instantiate(prefabToSpawn, hit.point, Quaternion.identity);
        obj.transform.GetChild(0).transform.localScale = scale; // Set the scale of the spawned object
    }

    public void SaveCurrentSettings()
    {
        string name = settingsNameInput.text;

        // Empty names and existing names are rejected, so saving never overwrites a preset.
        if (string.IsNullOrEmpty(name) || savedSettings.ContainsKey(name))
        {
            Debug.LogError("Invalid or duplicate settings name.");
            return;
        }

        // Vector3 is a struct, so the preset stores a copy; later edits to scale do not change it.
        savedSettings[name] = scale;
        SaveSettings();
        settingsNameInput.text = ""; // Clear the input field
        PopulateDropdown();
    }

    private void PopulateDropdown()
    {
        settingsDropdown.ClearOptions();
        List<string> settingNames = new List<string>(savedSettings.Keys);
        // Reverses the dictionary's enumeration order before listing the names.
        settingNames.Reverse();
        settingsDropdown.AddOptions(settingNames);
    }

    public void ApplySelectedSettings(int index)
    {
        // Looks up the preset by the option's label text, so the dropdown and dictionary are
        // matched by name, not position.
        string selectedSetting = settingsDropdown.options[index].text;
        if (savedSettings.TryGetValue(selectedSetting, out Vector3 settings))
        {
            scale = settings;

            // Writes back in field units: a scale.x of 0.5 shows as "50".
            diameter.text = (scale.x * 100).ToString();
            height.text = (scale.y * 100).ToString();

            // Update the preview
            currentPreview.transform.GetChild(0).transform.localScale = scale;
        }
    }

    private void LoadSettings()
    {
        savedSettings.Clear();
        // "Settings_Keys" holds the names joined by ';' and each "Settings_<name>" holds "x,y,z"
        // in invariant culture; the empty default splits into one empty entry, which is skipped.
        string[] keys = PlayerPrefs.GetString("Settings_Keys", "").Split(';');

        foreach (string key in keys)
        {
            if (!string.IsNullOrEmpty(key))
            {
                string[] settingsData = PlayerPrefs.GetString("Settings_" + key).Split(',');
                // Entries that are not exactly three parsable numbers are skipped without a
                // message.
                if (settingsData.Length == 3 &&
                    float.TryParse(settingsData[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float scaleX) &&
                    float.TryParse(settingsData[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float scaleY) &&
                    float.TryParse(settingsData[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float scaleZ))
                {
                    savedSettings[key] = new Vector3(scaleX, scaleY, scaleZ);
                }
            }
        }
    }

    private void SaveSettings()
    {
        // Every save rewrites the whole name list and every entry.
        string keys = string.Join(";", savedSettings.Keys);
        PlayerPrefs.SetString("Settings_Keys", keys);

        foreach (var entry in savedSettings)
        {
            string settingsData = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", entry.Value.x, entry.Value.y, entry.Value.z);
            PlayerPrefs.SetString("Settings_" + entry.Key, settingsData);
        }

        // Flushes PlayerPrefs to storage.
        PlayerPrefs.Save();
    }

    public void DeleteCurrentSetting()
    {
        int selectedIndex = settingsDropdown.value;
        string selectedKey = settingsDropdown.options[selectedIndex].text;

        if (savedSettings.ContainsKey(selectedKey))
        {
            savedSettings.Remove(selectedKey);
            // Removes the entry's own value; SaveSettings then rewrites the name list without it.
            PlayerPrefs.DeleteKey("Settings_" + selectedKey);
            SaveSettings();
            PopulateDropdown();
        }
        else
        {
            Debug.LogError("Setting to delete not found.");
        }
    }

    public void DestroyAllLivingObjects()
    {
        // Each object is taken out of the detection list before Destroy, which takes effect at the
        // end of the frame, so the list stops blocking spawning right away.
        GameObject[] LivingObjects = GameObject.FindGameObjectsWithTag("Object");

        for (int i = 0; i < LivingObjects.Length; i++)
        {
            objectDetection.Objects.Remove(LivingObjects[i].gameObject);
            Destroy(LivingObjects[i]);
        }
    }
}
