/*
 * Rotates this object each frame by the change in an angle read from
 * udpCommunication.receivedData[index], converted from radians to degrees, about whichever of the
 * X, Y and Z flags are set, negated when invertValue is on. Because only differences are applied,
 * the object's rotation follows the input relative to its starting orientation.
 */
using UnityEngine;

public class UpdatePosition : MonoBehaviour
{
    [SerializeField]
    private UdpCommunication udpCommunication;
    public bool rotateAroundX = false;
    public bool rotateAroundZ = false;
    public bool rotateAroundY = true;
    public bool invertValue = false;
    public int index;

    /// <summary>
    /// Starts at 0, so the first frame rotates by the full input value.
    /// </summary>
    private float previousInputRotation;
    private float inputRotation;

    void Update()
    {
        if (udpCommunication.receivedData.Length > index)
        {
            inputRotation = udpCommunication.receivedData[index];
        } else
        {
            // With too little data the input reads 0, so the object turns back by the last value
            // it had reached.
            inputRotation = 0;
        }

        // Example: 0.5 rad last frame and 0.6 rad now give 0.1 rad, or about 5.73°.
        float rotationDifference = inputRotation - previousInputRotation;

        // Convert to degrees
        rotationDifference *= Mathf.Rad2Deg;

        float xRotation = rotateAroundX ? rotationDifference : 0f;
        float yRotation = rotateAroundY ? rotationDifference : 0f;
        float zRotation = rotateAroundZ ? rotationDifference : 0f;

        // Apply inversion if needed
        xRotation = invertValue ? -xRotation : xRotation;
        yRotation = invertValue ? -yRotation : yRotation;
        zRotation = invertValue ? -zRotation : zRotation;

        // Rotate works in the object's local space by default.
        transform.Rotate(xRotation, yRotation, zRotation);

        // Update previousInputRotation for the next frame
        previousInputRotation = inputRotation;
    }
}
