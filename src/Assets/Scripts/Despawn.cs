using UnityEngine;

/// <summary>
/// When the entering collider sits on a child, the parent is destroyed along with it, so no empty
/// root is left behind.
/// </summary>
public class Despawn : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        // Check if the collider belongs to an object with a parent
        if (other.transform.parent != null)
        {
            // Destroy the parent object
            Destroy(other.transform.parent.gameObject);
        }
        else
        {
            // Destroy itself if no parent exists
            Destroy(other.gameObject);
        }
    }
}
