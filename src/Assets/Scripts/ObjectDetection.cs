using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Tracks objects inside the trigger and sends the first one's position and footprint area through
/// channels 0 to 2.
/// </summary>
public class ObjectDetection : MonoBehaviour
{
    [SerializeField] private UdpCommunication UdpCommunication;
    [SerializeField] private TMP_Text textfield;

    [SerializeField] private Vector3 offset = new Vector3(-2.4f, -0.336f, -2.197f);

    private float[] data = new float[3];

    public List<GameObject> Objects = new List<GameObject>();  // List to store multiple GameObjects

    void Start() => InvokeRepeating("PrintObjectPos", 0.5f, 1);

    // This is called when another collider enters the trigger
    private void OnTriggerEnter(Collider collision)
    {
        // Add the object to the list
        Objects.Add(collision.gameObject);
    }

    // This is called when another collider exits the trigger
    private void OnTriggerExit(Collider collision)
    {
        // Remove the object from the list when it leaves the trigger zone
        Objects.Remove(collision.gameObject);
    }

    // Send the position and area of the first detected object
    private void FixedUpdate()
    {
        // Destroying an object raises no OnTriggerExit, so its null entry is pruned here before
        // Objects[0] is read.
        Objects.RemoveAll(obj => obj == null);
        
        if (Objects.Count > 0)
        {
            // Axes are remapped to the receiver's frame: z comes first and negated x second, both
            // relative to offset and times 100. For example, z = -1.197 gives 100.
            data[0] = (Objects[0].transform.position.z - offset.z) * 100; // z axis
            data[1] = -(Objects[0].transform.position.x - offset.x) * 100; // x axis
            // Area of a circle whose diameter is localScale.x * 100. For example, scale 0.5 gives
            // r = 25 and an area of about 1963.5.
            data[2] = Mathf.Pow(Objects[0].transform.localScale.x*100 / 2, 2) * Mathf.PI; // searching area (A = r * r * pi)
        }
        else
        {
            // All zeros are sent while nothing is in the zone.
            data[0] = 0;
            data[1] = 0;
            data[2] = 0;
        }

        int i = 0;
        foreach (float value in data)
        {
            UdpCommunication.UpdateSendingValues(value, i);
            i++;
        }
    }

    private void PrintObjectPos()
    {
        textfield.text = $"[{Mathf.Round(data[0])}, {Mathf.Round(data[1])}]";
    }
}
