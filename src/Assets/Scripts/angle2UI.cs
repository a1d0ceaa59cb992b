/*
 * Once a second, after a 0.5 s delay, copies the first three received values and shows each
 * rounded to two decimals, for example 1.2345 as 1.23.
 */
using System;
using TMPro;
using UnityEngine;

public class angle2UI : MonoBehaviour
{
    [SerializeField] private UdpCommunication serverExample;
    [SerializeField] private TMP_Text textfield;

    private float[] angles = new float[3];

    void Start() => InvokeRepeating("PrintAngles", 0.5f, 1);

    private void PrintAngles()
    {
        Array.Copy(serverExample.receivedData, angles, 3);

        textfield.text = $"[{Mathf.Round(angles[0] * 100) / 100}, {Mathf.Round(angles[1] * 100) / 100}, {Mathf.Round(angles[2] * 100) / 100}]";
    }
}
