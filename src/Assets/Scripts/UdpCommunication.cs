using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;

public class UdpCommunication : MonoBehaviour
{
    // Public variables for setting IP addresses and ports
    public int receivePort = 5005;  // Port for receiving UDP data
    public int sendPort = 5006;  // Port for sending UDP data
    public string sendIP = "127.0.0.1"; // IP address for sending UDP data

    public float[] receivedData = new float[6];  // Store received data
    public double[] dataToSend = new double[5];  // Store data to send

    private UdpClient receiveClient;
    private UdpClient sendClient; // Client for sending data
    private IPEndPoint remoteEndPoint;

    private float timer = 0f;

    public bool ActiveConnection { get; private set; } = false;
    private float lastReceivedTime = 0f;
    private bool receivedDataFlag = false;
    private float currentTime = 0f;

    // UI elements for changing ports
    public InputField receivePortInputField;
    public InputField sendPortInputField;
    public Toggle enableCommunication;

    void Start()
    {
        // Set initial port values in the input fields
        receivePortInputField.text = receivePort.ToString();
        receivePortInputField.onEndEdit.AddListener(OnReceivePortChanged);

        sendPortInputField.text = sendPort.ToString();
        sendPortInputField.onEndEdit.AddListener(OnSendPortChanged);

        enableCommunication.onValueChanged.AddListener(ToggleCommunication);
        enableCommunication.isOn = true;

        // Initialize communication by default
        StartCommunication();
    }

    // Event handler for when the receive port is changed via the input field
    void OnReceivePortChanged(string newPort)
    {
        if (int.TryParse(newPort, out int port))
        {
            // There is no range check. The new port applies only on the next start, and an invalid
            // one makes initialization throw, which is logged.
            receivePort = port;
        }
        else
        {
            Debug.LogError("Invalid receive port number.");
        }
    }

    // Event handler for when the send port is changed via the input field
    void OnSendPortChanged(string newPort)
    {
        if (int.TryParse(newPort, out int port))
        {
            sendPort = port;
        }
        else
        {
            Debug.LogError("Invalid send port number.");
        }
    }

    void InitializeReceiver()
    {
        try
        {
            remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
            receiveClient = new UdpClient(new IPEndPoint(IPAddress.Any, receivePort));
            Debug.Log("Listening for UDP data on port: " + receivePort + " as a server.");

            receiveClient.BeginReceive(new AsyncCallback(ReceiveCallback), null);
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to initialize UDP receiver. Error: " + e.Message);
        }
    }

    void InitializeSender()
    {
        try
        {
            sendClient = new UdpClient();
            // For UDP, Connect only sets the default destination and sends nothing. Send without
            // an endpoint relies on it.
            sendClient.Connect(sendIP, sendPort); // Connect to the send IP and port
            Debug.Log($"UDP sender initialized to {sendIP}:{sendPort}");
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to initialize UDP sender. Error: " + e.Message);
        }
    }

    void Update()
    {

        // Block updates if communication is disabled
        if (enableCommunication.isOn == false || sendClient == null)
            return;

        timer += Time.deltaTime;

        // The callback thread only sets the flag. The timestamp is taken here because Time.time
        // must be read on the main thread.
        if (receivedDataFlag)
        {
            currentTime = Time.time;
            lastReceivedTime = currentTime;  // Update time when data is received
            receivedDataFlag = false; // Reset flag after processing
        }

        // Check if data hasn't been received for more than 2 seconds, send locally updated values
        if (Time.time - lastReceivedTime > 2f)
        {
            ActiveConnection = false;

            // Send locally updated values at a rate of 1 time per second
            while (timer >= 1.0f)
            {
                timer -= 1.0f;
                // This is only the millisecond part of the clock, 0 to 999, not a full timestamp.
                float timeValue = DateTime.Now.Millisecond; // Get current time
                UpdateSendingValues(timeValue, 4); // Update the 5th element (index 4) in dataToSend with the new time value

                SendData(dataToSend);
            }
        }
        else
        {
            ActiveConnection = true;
        }
    }



    private void ReceiveCallback(IAsyncResult result)
    {
        try
        {
            // This runs on a socket thread. Returning here does not call BeginReceive again, so
            // receiving stops until the receiver is initialized again.
            if (enableCommunication.isOn == false || receiveClient == null) // Block updates if communication is disabled
                return;

            byte[] receivedBytes = receiveClient.EndReceive(result, ref remoteEndPoint);

            // Copies at most 24 bytes (6 floats × 4). A shorter packet, e.g. 16 bytes, overwrites
            // only receivedData[0..3], and the rest keep values from earlier packets.
            int byteCount = Math.Min(receivedBytes.Length, Buffer.ByteLength(receivedData));
            Buffer.BlockCopy(receivedBytes, 0, receivedData, 0, byteCount);

            // The sixth received float is stored into the fifth outgoing double, so the reply
            // echoes it back.
            UpdateSendingValues(receivedData[5], 4);

            // Send locally updated values immediately on the server side
            SendData(dataToSend);

            // Flag that data has been received
            receivedDataFlag = true;

            // Continue listening for new packets
            receiveClient.BeginReceive(new AsyncCallback(ReceiveCallback), null);
        }
        catch (SocketException se)
        {
            Debug.LogError("Socket exception: " + se.Message);
            // Binds a new client on receivePort and starts receiving again.
            InitializeReceiver(); // Try to reinitialize the receiver in case of failure
        }
        catch (ObjectDisposedException)
        {
            Debug.LogWarning("UDP client closed, reinitializing receiver.");
            InitializeReceiver(); // Reinitialize receiver if the client was disposed
        }
    }

    public void UpdateSendingValues(float newValue, int index)
    {
        // Both the socket thread and the main thread write into this array.
        lock (dataToSend)  // Prevent threading issues
        {
            dataToSend[index] = newValue;
        }
    }

    void SendData(double[] data)
    {
        try
        {
            if (sendClient == null)
            {
                Debug.LogWarning("Send client not initialized. Data not sent.");
                return;
            }
            // 5 doubles × 8 = 40 bytes, raw in the machine's byte order.
            byte[] sendBytes = new byte[data.Length * sizeof(double)];
            Buffer.BlockCopy(data, 0, sendBytes, 0, sendBytes.Length);

            sendClient.Send(sendBytes, sendBytes.Length);

        }
        catch (SocketException se)
        {
            Debug.LogError("Socket exception: " + se.Message);
        }
    }

    void StopCommunication()
    {
        timer = 0f;
        // Close existing clients if they are open
        if (receiveClient != null)
        {
            UdpClient closingClient = receiveClient;
            receiveClient = null; // before Close, so that ReceiveCallback sees the receiver stopped and opens no new one
            closingClient.Close();
            closingClient.Dispose();
        }

        if (sendClient != null)
        {
            sendClient.Close();
            sendClient.Dispose();
            sendClient = null;
        }

        Debug.Log("Communication stopped.");
    }
    void StartCommunication()
    {
        InitializeReceiver();
        InitializeSender();
        Debug.Log("Communication started.");
    }
    public void ToggleCommunication(bool enable)
    {
        // Starts only when fully stopped and stops only when something is open, so repeating the
        // same state does nothing.
        if (enable && receiveClient == null && sendClient == null)
        {
            StartCommunication();
        }
        else if (!enable && (receiveClient != null || sendClient != null))
        {
            StopCommunication();
        }

        // Disable input fields only when communication is active
        receivePortInputField.interactable = !enable;
        sendPortInputField.interactable = !enable;

    }

    void OnApplicationQuit()
    {
        // Clean up UDP clients when the application quits
        StopCommunication();
    }
}
