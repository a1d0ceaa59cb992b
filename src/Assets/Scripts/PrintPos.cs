/*
 * Ten times a second, after a one-second delay, shows this object's position minus offset,
 * multiplied by 100 and rounded, in the order z, negated x, y.
 */
using TMPro;
using UnityEngine;

public class PrintPos : MonoBehaviour
{
    [SerializeField] private Vector3 offset = new Vector3(-2.4f, -0.336f, -2.197f);
    [SerializeField] private TMP_Text textfield;

    void Start() => InvokeRepeating("PrintPosition", 1, 0.1f);

    private void PrintPosition()
    {
        Vector3 newPos = transform.position - offset;
        textfield.text = $"[{Mathf.Round(newPos.z * 100)}, {Mathf.Round(-newPos.x * 100)}, {Mathf.Round(newPos.y * 100)}]";
    }
}
