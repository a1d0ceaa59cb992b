using TMPro;
using UnityEngine;

/// <summary>
/// Vacuum gripper: grabs an "Object" that fully covers the cup while vacuum is on, carries it at a
/// fixed offset, and reports the sensor value on send channel 3.
/// </summary>
public class SuctionCupDetector : MonoBehaviour
{
    private MeshCollider triggerCollider;
    private Rigidbody detectedObjectRb;
    private Transform detectedObject;
    [HideInInspector] public bool isObjectAttached = false;
    private Vector3 offset;
    [SerializeField] private UdpCommunication udpCommunication;
    [SerializeField] private TMP_Text vacuumsetting_textfield;
    [SerializeField] private TMP_Text vaccumsensor_textfield;
    public bool isDrawingVacuum = true;

    // Upward pull distance
    private const float upwardPullDistance = 0.005f;
    private bool hasPulledUpward = false; // Track if the upward pull has occurred

    void Start()
    {
        // Get the MeshCollider component on the suction cup
        triggerCollider = GetComponent<MeshCollider>();
        // Only logs the problem; a non-trigger collider does not raise OnTriggerEnter or
        // OnTriggerExit.
        if (!triggerCollider.isTrigger)
        {
            Debug.LogError("The collider must be set as a trigger.");
        }
    }

    // Trigger when another collider enters the suction trigger
    private void OnTriggerEnter(Collider other)
    {
        // Check conditions: Fully covered, vacuum on, and is tagged "Object"
        if (IsFullyCovering(other) && isDrawingVacuum == true && other.CompareTag("Object"))
        {
            // Coverage is checked only at the moment of entry.
            AttachObject(other);
        }
    }

    // Trigger when an object exits the suction trigger
    private void OnTriggerExit(Collider other)
    {
        if (detectedObject != null && other.transform == detectedObject)
        {
            
            DetachObject();
        }
    }

    void FixedUpdate()
    {
        if (udpCommunication.receivedData.Length > 4)
        {
            float receivedVacuumSetting = udpCommunication.receivedData[4];

            // A value below 0.5 on channel 4 means vacuum on. Without that channel the last state
            // is kept, which starts as on.
            isDrawingVacuum = receivedVacuumSetting < 0.5f;
        }

        // If an object is attached, move it according to the suction cup's movement
        if (isObjectAttached)
        {
            if (isDrawingVacuum == true)
            {
                if (detectedObject != null)
                {
                    // Apply the initial upward pull only once
                    if (!hasPulledUpward)
                    {
                        detectedObject.position += Vector3.up * upwardPullDistance;
                        hasPulledUpward = true; // Mark as pulled to prevent future pulls
                    }

                    // Keep the object in a position relative to the suction cup without additional rotation
                    detectedObject.position = transform.position + offset;
                    // The transform is set every physics step, and gravity is off, so the body
                    // does not sag between steps.
                    detectedObject.rotation = Quaternion.identity;
                }
            } else
            {
                // Turning off the vacuum drops the object even while it is still inside the
                // trigger.
                DetachObject();
            }
            
        }

        // Updated every step, whether or not an object is attached.
        vacuumsetting_textfield.text = isDrawingVacuum == true? "True" : "False";
    }

    // Attach the object to the suction cup
    private void AttachObject(Collider other)
    {
        detectedObject = other.transform;
        detectedObjectRb = other.GetComponent<Rigidbody>();

        // Disable gravity and reset velocity
        if (detectedObjectRb != null)
        {
            detectedObjectRb.useGravity = false;
            // Cleared so the body carries no momentum while it is held.
            detectedObjectRb.velocity = Vector3.zero;
            detectedObjectRb.angularVelocity = Vector3.zero;
        }

        // Record the attach offset
        offset = detectedObject.position - transform.position;
        // The offset measured just above keeps the object where it touched, not snapped to the cup
        // centre.
        isObjectAttached = true;
        hasPulledUpward = false; // Reset upward pull flag when a new object attaches
        // Channel 3 and the text field always show the same value; DetachObject sets both back to
        // 0.
        udpCommunication.UpdateSendingValues(-0.25f, 3);
        vaccumsensor_textfield.text = "[-0.25]";

        Debug.Log("Object attached");
    }

    // Detach the object from the suction cup
    private void DetachObject()
    {
        if (detectedObjectRb != null)
        {
            detectedObjectRb.useGravity = true;
            // Cleared so the released object falls straight down instead of keeping earlier
            // motion.
            detectedObjectRb.velocity = Vector3.zero;
            detectedObjectRb.angularVelocity = Vector3.zero;
        }

        detectedObject = null;
        detectedObjectRb = null;
        isObjectAttached = false;
        udpCommunication.UpdateSendingValues(0f, 3);
        vaccumsensor_textfield.text = "[0]";
    }

    // Check if the other collider fully covers the suction cup
    private bool IsFullyCovering(Collider other)
    {
        // Compares the x/z footprint of the world-space boxes only; height is ignored.
        Bounds suctionBounds = triggerCollider.bounds;
        Bounds otherBounds = other.bounds;

        return (
            otherBounds.min.x <= suctionBounds.min.x &&
            otherBounds.max.x >= suctionBounds.max.x &&
            otherBounds.min.z <= suctionBounds.min.z &&
            otherBounds.max.z >= suctionBounds.max.z
        );
    }
}
