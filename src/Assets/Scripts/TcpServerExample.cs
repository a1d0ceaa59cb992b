/*
 * Runs two TCP listeners on background threads. One accepts a client that streams messages of five
 * raw 32-bit floats into values; SendLoop writes the five sendingValues to the client accepted by
 * the other every interval milliseconds. Start fills the port and interval fields and starts the
 * servers. The toggle then stops or restarts everything and unlocks the fields only while stopped,
 * so edited ports take effect on the next start. isRunning is the flag every loop polls, and
 * sendingValues is locked so other code can call UpdateSendingValues while the send thread
 * serializes the array.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;

public class TcpServerExample : MonoBehaviour
{
    private TcpListener receiveServer;
    private TcpListener sendServer;
    private TcpClient receiveClient;
    private TcpClient sendClient;
    private NetworkStream receiveStream;
    private NetworkStream sendStream;
    private Thread receiveServerThread;
    private Thread sendServerThread;
    private Thread sendingThread;
    private bool isRunning = false;
    public InputField receivePortInputField;
    public InputField sendPortInputField;
    public InputField intervalInputField;
    public Toggle serverToggle; // Reference to the toggle

    /// <summary>
    /// The receive thread replaces this with a new array on each complete message; the slot
    /// meanings are listed in HandleReceiveClient.
    /// </summary>
    public float[] values = new float[5]; // Received values

    /// <summary>
    /// SendLoop overwrites slot 4 with a timestamp before each send, so values written there by
    /// callers are replaced.
    /// </summary>
    private float[] sendingValues = new float[5]; // Values to send

    private int receivePort = 55000; // Default port to listen on
    private int sendPort = 55001; // Default port to send on
    /// <summary>
    /// 1000 / 32 = 31.25 ms, about 32 sends per second.
    /// </summary>
    private double interval = 1000.0f/32.0f; // Default send interval in milliseconds

    void Start()
    {
        // Set default values in input fields
        receivePortInputField.text = receivePort.ToString();
        receivePortInputField.onEndEdit.AddListener(OnReceivePortChanged);

        sendPortInputField.text = sendPort.ToString();
        sendPortInputField.onEndEdit.AddListener(OnSendPortChanged);

        intervalInputField.text = interval.ToString();
        intervalInputField.onEndEdit.AddListener(OnIntervalChanged);

        // Set the initial state of the toggle and sync it with the server state
        serverToggle.onValueChanged.AddListener(OnToggleChanged);

        // The fields start locked because the servers start immediately below.
        receivePortInputField.interactable = false;
        sendPortInputField.interactable = false;
        intervalInputField.interactable = false;

        StartServers();
        serverToggle.isOn = true; // Assume server will start successfully
    }

    // Event handler for receive port input field change
    private void OnReceivePortChanged(string newPort)
    {
        if (int.TryParse(newPort, out int port))
        {
            // The listener is already bound, so a new port is used only at the next StartServers.
            receivePort = port;
        }
        else
        {
            UnityEngine.Debug.LogError("Invalid receive port number.");
        }
    }

    // Event handler for send port input field change
    private void OnSendPortChanged(string newPort)
    {
        if (int.TryParse(newPort, out int port))
        {
            sendPort = port;
        }
        else
        {
            UnityEngine.Debug.LogError("Invalid send port number.");
        }
    }

    // Event handler for interval input field change
    private void OnIntervalChanged(string newInterval)
    {
        // Parsed with the current culture, in milliseconds; SendLoop reads interval on every
        // cycle.
        if (double.TryParse(newInterval, out double parsedInterval))
        {
            interval = parsedInterval;
        }
        else
        {
            UnityEngine.Debug.LogError("Invalid interval.");
        }
    }

    // Event handler for toggle change
    private void OnToggleChanged(bool isServerOn)
    {
        if (isServerOn)
        {
            StartServers();
        }
        else
        {
            StopServers();
        }

        // Set the interactable property of input fields based on toggle state
        receivePortInputField.interactable = !isServerOn;
        // Ports and interval can be edited only while the servers are stopped.
        sendPortInputField.interactable = !isServerOn;
        intervalInputField.interactable = !isServerOn;
    }

    void SendServerLoop()
    {
        while (isRunning)
        {
            try
            {
                // Pending is polled so the loop never blocks in AcceptTcpClient and can notice
                // isRunning going false; a new client replaces sendClient and sendStream.
                if (sendServer.Pending())
                {
                    sendClient = sendServer.AcceptTcpClient();
                    sendStream = sendClient.GetStream();
                    UnityEngine.Debug.Log("Client connected to send server.");
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Send server loop exception: " + e.Message);
            }

            Thread.Sleep(1);
        }
    }

    public void UpdateSendingValues(float newValue, int index)
    {
        lock (sendingValues)
        {
            // The lock keeps this write from interleaving with SendLoop's copy of all five values;
            // index must be 0–4.
            sendingValues[index] = newValue;
        }
    }

    void StartServers()
    {
        try
        {
            receiveServer = new TcpListener(IPAddress.Any, receivePort);
            receiveServer.Start();
            // Set before the threads start, so their loops don't exit at once.
            isRunning = true;

            receiveServerThread = new Thread(ReceiveServerLoop);
            receiveServerThread.Start();

            sendServer = new TcpListener(IPAddress.Any, sendPort);
            sendServer.Start();

            sendServerThread = new Thread(SendServerLoop);
            sendServerThread.Start();

            // The sending thread starts without a client and skips sending until one connects.
            StartSendingThread();

            UnityEngine.Debug.Log("Servers started on ports " + receivePort + " and " + sendPort + ".");
        }
        catch (Exception e)
        {
            // A failure such as a port already in use is only logged, and the steps after it are
            // not run.
            UnityEngine.Debug.LogError("Server start exception: " + e.Message);
        }
    }

    void StopServers()
    {
        // Clearing the flag first lets every loop end. Closing the receive client after the joins
        // also unblocks a HandleReceiveClient thread waiting in Read; its exception is caught and
        // not logged because isRunning is already false.
        isRunning = false;

        // Stop the servers
        receiveServer?.Stop();
        sendServer?.Stop();

        // Wait for threads to complete
        receiveServerThread?.Join();
        sendServerThread?.Join();
        sendingThread?.Join();

        // Close clients
        receiveClient?.Close();
        sendClient?.Close();

        // Close streams
        receiveStream?.Close();
        sendStream?.Close();

        UnityEngine.Debug.Log("Servers stopped.");
    }

    void ReceiveServerLoop()
    {
        while (isRunning)
        {
            try
            {
                // Polls every 10 ms.
                if (receiveServer.Pending())
                {
                    receiveClient = receiveServer.AcceptTcpClient();
                    receiveStream = receiveClient.GetStream();
                    UnityEngine.Debug.Log("Client connected to receive server.");

                    // Each accepted client gets its own handler thread, which reads the
                    // receiveClient and receiveStream fields that the newest connection has
                    // overwritten.
                    Thread receiveClientThread = new Thread(HandleReceiveClient);
                    receiveClientThread.Start();
                }
            }
            catch (Exception e)
            {
                if (isRunning)
                {
                    UnityEngine.Debug.LogError("Receive server loop exception: " + e.Message);
                }
            }

            Thread.Sleep(10);
        }
    }

    void HandleReceiveClient()
    {
        // Five floats of four bytes each make one 20-byte message.
        int numberOfFloats = 5; // sidepoints for conveyor, x for robot, z for robot, vacuum setting, unused
        int byteSize = 4; // 4 bytes per float
        byte[] buffer = new byte[numberOfFloats * byteSize];
        int bytesRead = 0; // bytes of the current message read so far

        while (isRunning && receiveClient != null && receiveClient.Connected)
        {
            try
            {
                // Read may return fewer bytes than asked for, so it resumes at bytesRead until 20
                // have accumulated; for example, reads of 12 and then 8 complete one message. The
                // count is limited to the remaining space, so a read never spans two messages.
                int read = receiveStream.Read(buffer, bytesRead, buffer.Length - bytesRead);

                // A result of 0 means the peer closed the connection.
                if (read == 0)
                {
                    break; // client disconnected
                }

                bytesRead += read;

                if (bytesRead == buffer.Length)
                {
                    bytesRead = 0;
                    float[] floats = new float[numberOfFloats];

                    for (int i = 0; i < numberOfFloats; i++)
                    {
                        // BitConverter uses the host's byte order, so the sender must encode the
                        // floats the same way.
                        floats[i] = BitConverter.ToSingle(buffer, i * byteSize);
                    }

                    // Swapping in a new array means code that already holds the old array never
                    // sees it half-updated.
                    lock (values)
                    {
                        values = floats;
                    }
                }
            }
            catch (Exception e)
            {
                if (isRunning)
                {
                    UnityEngine.Debug.LogError("Client handling exception: " + e.Message);
                }
                // Any exception ends handling of this client.
                break;
            }
        }

        // Runs both when the client disconnects and when the servers stop.
        receiveStream?.Close();
        receiveClient?.Close();

        UnityEngine.Debug.Log("Receive client disconnected.");
    }

    void SendLoop()
    {
        int numberOfFloats = 5; // Number of floats to send
        int byteSize = 4; // 4 bytes per float
        Stopwatch stopwatch = new Stopwatch();

        stopwatch.Start();

        while (isRunning)
        {
            if (sendClient != null && sendClient.Connected)
            {
                try
                {
                    // Millisecond is only the 0–999 part of the current second, so this value
                    // wraps every second.
                    float timestamp = DateTime.Now.Millisecond; // get timestamp
                    UpdateSendingValues(timestamp, 4); // update timestamp in sending array

                    byte[] bufferToSend = new byte[numberOfFloats * byteSize];

                    lock (sendingValues)
                    {
                        for (int i = 0; i < numberOfFloats; i++)
                        {
                            // Each float goes to offsets 0, 4, 8, 12 and 16 of the 20-byte buffer,
                            // in the host's byte order.
                            Array.Copy(BitConverter.GetBytes(sendingValues[i]), 0, bufferToSend, i * byteSize, byteSize);
                        }
                    }
                    // Written outside the lock, so a slow network write doesn't hold up
                    // UpdateSendingValues callers.
                    sendStream.Write(bufferToSend, 0, bufferToSend.Length);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError("Send loop exception: " + e.Message);
                }
            }

            // Wait until the send interval has passed
            double timePassed = stopwatch.Elapsed.TotalMilliseconds;
            // Loops on the stopwatch without sleeping until interval ms have passed since the last
            // restart; time spent sending counts toward the interval, so each cycle lasts about
            // interval when sending is faster.
            while (timePassed < interval)
            {
                // Wait 
                timePassed = stopwatch.Elapsed.TotalMilliseconds;
            }
            // Restarted after the wait, so the next interval is measured from here.
            stopwatch.Restart();
        }

        // Reached only after isRunning goes false.
        sendStream?.Close();
        sendClient?.Close();

        UnityEngine.Debug.Log("Send client disconnected.");
    }

    void StartSendingThread()
    {
        // Any previous sending thread is aborted before the field is replaced with a new one.
        if (sendingThread != null)
        {
            sendingThread.Abort();
        }

        sendingThread = new Thread(SendLoop);
        sendingThread.Start();
    }

    void OnApplicationQuit()
    {
        // The threads created here are foreground threads by default, so they are stopped and
        // joined when the application quits.
        StopServers();
    }
}
