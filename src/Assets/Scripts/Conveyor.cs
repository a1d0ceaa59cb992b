/*
 * Drives a conveyor belt from a value that udpCommunication streams. Each physics step reads
 * receivedData[index], divides it by 100 and turns the change since the previous step into
 * currentVelocity. In Push mode, objects touching the belt are moved along GetDirection by that
 * velocity. In Pull mode, the belt's own transform is offset from its stored start position. When
 * the connection is inactive or the array is too short, the velocity and last distance reset to
 * zero.
 */
using UnityEngine;

public class Conveyor : MonoBehaviour
{
    public enum BeltForceMode
    {
        Push,
        Pull
    }

    public enum RelativeDirection
    {
        Up,
        Down,
        Left,
        Right,
        Forward,
        Backward
    }

    [SerializeField]
    public UdpCommunication udpCommunication;

    [SerializeField, Tooltip("Local direction does this push objects.")]
    private RelativeDirection direction = RelativeDirection.Down;

    public int index;

    private BeltForceMode beltMode;

    private Rigidbody body;

    private Vector3 pos;

    public float lastDistance = 0f; // last received data
    public float currentVelocity = 0f; // velocity from UDP data

    private float lastUpdateTime = 0f; // time of the last update

    public void Awake()
    {
        body = GetComponent<Rigidbody>();

        pos = transform.position; // Store the initial position of the belt
    }

    // Called every fixed framerate frame, if the MonoBehaviour is enabled.
    public void FixedUpdate()
    {

        // The length check keeps index inside the received array; both it and an active connection
        // are required before a reading is used.
        if (udpCommunication.receivedData.Length > index && udpCommunication.ActiveConnection)
        {
            float receivedDistance = udpCommunication.receivedData[index]/100.0f;

            float currentTime = Time.time;
            // Example: a reading of 250 gives 2.5; with a previous 2.0 and deltaTime 0.02 the
            // velocity is (2.5 − 2.0) / 0.02 = 25.
            float deltaTime = currentTime - lastUpdateTime;

            // Guards against dividing by zero, for instance when lastUpdateTime and Time.time are
            // both 0 on the first step.
            if (deltaTime > 0)
            {
                currentVelocity = (receivedDistance - lastDistance) / deltaTime;
            }

            lastDistance = receivedDistance;
            lastUpdateTime = currentTime;
        } else
        {
            currentVelocity = 0.0f;
            lastDistance = 0.0f;
            // Stamps the current time so the next delta is measured from this step.
            lastUpdateTime = Time.time;
        }

        // Update the position of the belt
        if (body != null && beltMode == BeltForceMode.Pull)
        {

            // Calculate the displacement of the belt
            Vector3 beltDisplacement = currentVelocity * GetDirection() * Time.fixedDeltaTime;
            // The displacement is taken from the stored start pos, not the current position, so it
            // does not accumulate across steps.
            transform.position = pos - beltDisplacement;

            body.MovePosition(pos);
        }
    }

    public void OnCollisionStay(Collision other)
    {

        if (other.rigidbody != null && !other.rigidbody.isKinematic && beltMode == BeltForceMode.Push)
        {

            // Calculate the displacement of the belt
            Vector3 beltDisplacement = currentVelocity * GetDirection() * Time.deltaTime;
            // Only non-kinematic rigidbodies are moved; colliders without a rigidbody, or with a
            // kinematic one, are left in place.
            other.rigidbody.MovePosition(other.transform.position + beltDisplacement);

        }
    }

    /// <summary>
    /// Maps the enum to the belt's own axes in world space, so rotating the belt rotates the push
    /// direction; the final forward return is reached only for a value outside the six named ones.
    /// </summary>
    public Vector3 GetDirection()
    {
        switch (direction)
        {
            case RelativeDirection.Up: return transform.up;
            case RelativeDirection.Down: return -transform.up;
            case RelativeDirection.Left: return -transform.right;
            case RelativeDirection.Right: return transform.right;
            case RelativeDirection.Forward: return transform.forward;
            case RelativeDirection.Backward: return -transform.forward;
        }

        return transform.forward; // default
    }
}
