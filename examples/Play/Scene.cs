// The scene, built in code as Unity's scene file would hold it: every script in it and every
// field that a script reads set. The host runs its frames and takes the user's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Built whole by its constructor; then the host calls Frame once a frame and Command between
/// frames, Show reads the state back, and Dispose ends the run, after which a new Scene starts from
/// an empty scene with Time.time back at 0.
/// </summary>
public class Scene : IDisposable
{
    // The controls by name: texts, fields, toggles, buttons and the settings dropdown
    public readonly Dictionary<string, Component> controls = new Dictionary<string, Component>();
    public readonly UdpCommunication udp;
    public readonly TcpServerExample tcp;
    public readonly Transform[] joints;
    public readonly Transform cup;
    public readonly ObjectDetection detection;
    public readonly ObjectSpawner spawner;
    public readonly CameraSwitcher switcher;
    /// <summary>
    /// Parent of the robot, the belt, the areas and the cameras; its scale stays 1, so their local
    /// positions are metres from the robot's origin.
    /// </summary>
    readonly Transform cell;

    public Scene()
    {
        // The robot's origin, as the scripts' offsets give it; places below are in m from it
        cell = new GameObject("Cell").transform;
        cell.position = new Vector3(-2.4f, -0.336f, -2.197f);

        GameObject communication = new GameObject("Communication");
        udp = communication.AddComponent<UdpCommunication>();
        // AddControl files each control under its name, so "type UdpReceivePort 5000" reaches this
        // field; Use refuses it while it is not interactable, as set just below.
        udp.receivePortInputField = AddControl<InputField>("UdpReceivePort");
        udp.sendPortInputField = AddControl<InputField>("UdpSendPort");
        udp.enableCommunication = AddControl<Toggle>("UdpEnable");
        // Locked while the link is on, as ToggleCommunication leaves them
        udp.receivePortInputField.interactable = udp.sendPortInputField.interactable = false;
        tcp = communication.AddComponent<TcpServerExample>();
        tcp.receivePortInputField = AddControl<InputField>("TcpReceivePort");
        tcp.sendPortInputField = AddControl<InputField>("TcpSendPort");
        tcp.intervalInputField = AddControl<InputField>("TcpInterval");
        tcp.serverToggle = AddControl<Toggle>("TcpEnable");

        // The arm: each joint the child of the one before, the first turning about Y, the others about X
        GameObject robot = Place("Robot", cell, 0, 0, 0);
        // Set writes fields by name through reflection; GetField gives null for a name the class
        // lacks, so a renamed field stops the constructor with a NullReferenceException.
        angle2UI angles = robot.AddComponent<angle2UI>();
        Set(angles, "serverExample", udp);
        Set(angles, "textfield", AddControl<TMP_Text>("Angles"));
        joints = new Transform[3];
        Transform parent = robot.transform;
        for (int i = 0; i < 3; i++)
        {
            // parent is reassigned each pass, so each joint hangs from the one before: Joint1 at
            // the robot's origin, Joint2 0.4 m above Joint1, Joint3 0.5 m along Z from Joint2, all
            // at scale 1.
            joints[i] = parent = Place("Joint" + (i + 1), parent, 0, i == 1 ? 0.4f : 0, i == 2 ? 0.5f : 0).transform;
            UpdatePosition update = parent.gameObject.AddComponent<UpdatePosition>();
            Set(update, "udpCommunication", udp);
            update.index = i;
            update.rotateAroundY = i == 0;
            update.rotateAroundX = i != 0;
        }
        // After the loop parent is Joint3, so the cup hangs 0.32 m below it; its scale of 0.04
        // makes its collider box 4 cm a side, since bounds take the world scale.
        GameObject suctionCup = Place("Suction cup", parent, 0, -0.32f, 0, 0.04f, 0.04f, 0.04f);
        cup = suctionCup.transform;
        // A trigger, so the stub physics sends it OnTriggerEnter and OnTriggerExit only for
        // overlapping colliders that have a Rigidbody on their object or a parent.
        suctionCup.AddComponent<MeshCollider>().isTrigger = true;
        SuctionCupDetector detector = suctionCup.AddComponent<SuctionCupDetector>();
        Set(detector, "udpCommunication", udp);
        Set(detector, "vacuumsetting_textfield", AddControl<TMP_Text>("VacuumSetting"));
        Set(detector, "vaccumsensor_textfield", AddControl<TMP_Text>("VacuumSensor"));
        Set(suctionCup.AddComponent<PrintPos>(), "textfield", AddControl<TMP_Text>("CupPosition"));

        // The belt runs along X, under the cup, towards the despawn zone at its end
        GameObject belt = Place("Conveyor belt", cell, 0, 0, 0.5f, 3, 0.1f, 0.6f);
        // Not a trigger, so an overlapping object with a Rigidbody makes the stub physics send
        // OnCollisionStay to the Conveyor on this object each frame.
        belt.AddComponent<Collider>();
        Conveyor conveyor = belt.AddComponent<Conveyor>();
        conveyor.udpCommunication = udp;
        conveyor.index = 3;
        Set(conveyor, "direction", Conveyor.RelativeDirection.Right);
        // A trigger over the belt's middle, X from -0.6 to 0.6 and Y from 0 to 0.2, so objects
        // resting on the belt there overlap it.
        GameObject detectionArea = Place("Detection area", cell, 0, 0.1f, 0.5f, 1.2f, 0.2f, 0.6f);
        detectionArea.AddComponent<Collider>().isTrigger = true;
        detection = detectionArea.AddComponent<ObjectDetection>();
        Set(detection, "UdpCommunication", udp);
        Set(detection, "textfield", AddControl<TMP_Text>("ObjectPosition"));
        // A 2 mm plate whose top, 0.051 + 0.001 = 0.052, lies just above the belt's top at 0.05,
        // so a ray from above meets it first; it is no trigger, because Raycast skips triggers.
        GameObject spawnArea = Place("Spawn area", cell, 0, 0.051f, 0.5f, 0.6f, 0.002f, 0.6f);
        spawnArea.tag = "SpawnArea";
        spawnArea.AddComponent<Collider>();
        GameObject despawnZone = Place("Despawn zone", cell, 1.4f, 0.1f, 0.5f, 0.2f, 0.2f, 0.6f);
        despawnZone.AddComponent<Collider>().isTrigger = true;
        despawnZone.AddComponent<Despawn>();

        // Prefabs are kept inactive, out of the scene
        GameObject prefab = new GameObject("Object");
        // The Rigidbody sits on the root and the tagged Collider on the child Body;
        // attachedRigidbody walks up the parents, so the body still counts as having a Rigidbody.
        prefab.AddComponent<Rigidbody>();
        GameObject body = Place("Body", prefab.transform, 0, 0, 0);
        body.tag = "Object";
        body.AddComponent<Collider>();
        // Inactive, so FindGameObjectsWithTag, Physics and the player loop all skip it; the copies
        // Instantiate makes are active.
        prefab.SetActive(false);
        GameObject preview = new GameObject("Preview");
        Place("Body", preview.transform, 0, 0, 0);
        preview.SetActive(false);

        spawner = new GameObject("Object spawner").AddComponent<ObjectSpawner>();
        spawner.prefabToSpawn = prefab;
        spawner.previewPrefab = preview;
        spawner.objectDetection = detection;
        spawner.diameter = AddControl<TMP_InputField>("Diameter");
        spawner.height = AddControl<TMP_InputField>("Height");
        spawner.settingsNameInput = AddControl<TMP_InputField>("SettingName");
        spawner.settingsDropdown = AddControl<TMP_Dropdown>("Settings");
        AddControl<Button>("Save").onClick.AddListener(spawner.SaveCurrentSettings);
        AddControl<Button>("Delete").onClick.AddListener(spawner.DeleteCurrentSetting);
        AddControl<Button>("Clear").onClick.AddListener(spawner.DestroyAllLivingObjects);

        switcher = new GameObject("Camera switcher").AddComponent<CameraSwitcher>();
        spawner.cameraSwitcher = switcher;
        // A perspective camera at Y 1.252, Z -0.7, pitched 45 degrees, zooming 20 to 60, and an
        // orthographic one 2 m up over Z 0.5, pitched 90 degrees, size 2, zooming 1 to 5.
        switcher.cameras = new[] { AddCamera("Perspective camera", false, 1.252f, -0.7f, 45, 60, 20, 60), AddCamera("Orthographic camera", true, 2, 0.5f, 90, 2, 1, 5) };
        switcher.cameraButtons = new[] { AddControl<Button>("Camera1"), AddControl<Button>("Camera2") };
        switcher.cameraButtons[0].onClick.AddListener(() => switcher.SwitchCamera(0));
        switcher.cameraButtons[1].onClick.AddListener(() => switcher.SwitchCamera(1));
        switcher.cameraKeys = new[] { KeyCode.Alpha1, KeyCode.Alpha2 };
        switcher.keypadKeys = new[] { KeyCode.Keypad1, KeyCode.Keypad2 };
        // Its constructor makes it EventSystem.current, which the click and type commands use.
        new GameObject("EventSystem").AddComponent<EventSystem>();
    }

    /// <summary>
    /// Parents without keeping the world place, so x, y and z are local; width, height and depth
    /// become the local scale, which a collider here takes as its box size.
    /// </summary>
    GameObject Place(string name, Transform parent, float x, float y, float z, float width = 1, float height = 1, float depth = 1)
    {
        GameObject placed = new GameObject(name);
        placed.transform.SetParent(parent, false);
        placed.transform.localPosition = new Vector3(x, y, z);
        placed.transform.localScale = new Vector3(width, height, depth);
        return placed;
    }

    T AddControl<T>(string name) where T : Component, new()
    {
        T control = new GameObject(name).AddComponent<T>();
        controls[name] = control;
        return control;
    }

    // Looking down on the spawn area at the pitch given, in degrees
    Camera AddCamera(string name, bool orthographic, float y, float z, float pitch, float zoom, float minZoom, float maxZoom)
    {
        GameObject placed = Place(name, cell, 0, y, z);
        placed.transform.localRotation = Quaternion.Euler(pitch, 0, 0);
        Camera camera = placed.AddComponent<Camera>();
        camera.orthographic = orthographic;
        // One zoom sets both; only orthographicSize matters for an orthographic camera and only
        // fieldOfView for a perspective one.
        camera.orthographicSize = camera.fieldOfView = zoom;
        CameraZoom cameraZoom = placed.AddComponent<CameraZoom>();
        Set(cameraZoom, "minZoom", minZoom);
        Set(cameraZoom, "maxZoom", maxZoom);
        return camera;
    }

    // As Unity's inspector sets a field, private serialized ones too
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    static object Get(object target, string field) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    public void Frame() => Application.RunFrame();

    // One command of the user, acting before the next frame
    public void Command(string line)
    {
        // At most three parts, so the last keeps its spaces: "type SettingName Large cup" gives
        // "Large cup" as the text; a missing word throws, and the host prints the message.
        string[] words = line.Trim().Split(new[] { ' ' }, 3);
        switch (words[0])
        {
            case "key":
                Input.keysDown.Add((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                break;
            case "scroll":
                Input.mouseScrollWheel = float.Parse(words[1], CultureInfo.InvariantCulture);
                break;
            case "click":
                // Screen pixels on the 1920 x 1080 screen the stub Camera assumes; the click also
                // clears the selected object.
                Input.mousePosition = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0);
                Input.mouseButtonDown = true;
                EventSystem.current.currentSelectedGameObject = null;
                break;
            case "type":
                InputField field = Use<InputField>(words[1]);
                // Selects the field, sets its text (empty if none follows the name) and fires
                // onEndEdit as a finished edit would; TMP_InputField passes too, being an
                // InputField.
                EventSystem.current.currentSelectedGameObject = field.gameObject;
                field.text = words.Length > 2 ? words[2] : "";
                field.onEndEdit.Invoke(field.text);
                break;
            case "press":
                Use<Button>(words[1]).onClick.Invoke();
                break;
            case "toggle":
                // Any word other than on turns it off; isOn fires onValueChanged only when the
                // state changes.
                Use<Toggle>(words[1]).isOn = words[2] == "on";
                break;
            case "select":
                Use<TMP_Dropdown>("Settings").value = int.Parse(words[1]);
                break;
            case "show":
                Console.Write(Show());
                break;
            default:
                throw new ArgumentException("Unknown command: " + line);
        }
    }

    // A control that is not interactable refuses the user
    T Use<T>(string name) where T : Selectable
    {
        if (!controls.TryGetValue(name, out Component control) || !(control is T))
        {
            throw new ArgumentException($"No {typeof(T).Name} named {name}");
        }
        if (!((T)control).interactable)
        {
            throw new ArgumentException(name + " is not interactable");
        }
        return (T)control;
    }

    // What the user sees
    public string Show()
    {
        var screen = new StringBuilder();
        Camera camera = switcher.cameras.First(c => c.gameObject.activeSelf);
        screen.AppendLine($"{camera.gameObject.name}: " + (camera.orthographic ? $"size {camera.orthographicSize}" : $"field of view {camera.fieldOfView}"));
        foreach (KeyValuePair<string, Component> control in controls)
        {
            screen.AppendLine($"{control.Key}: {Describe(control.Value)}");
        }
        screen.AppendLine("Joint angles: " + string.Join(" ", joints.Select(j => j.localRotation.eulerAngles)));
        screen.AppendLine("Suction cup at " + cup.position);
        // currentPreview is a private field of the spawner, so it is read through Get.
        GameObject preview = (GameObject)Get(spawner, "currentPreview");
        screen.AppendLine("Preview: " + (preview.activeSelf ? $"at {preview.transform.position}, size {preview.transform.GetChild(0).localScale}" : "hidden"));
        // Only active objects tagged Object qualify, which are the Body children of spawned
        // copies; their lossyScale includes the copy root's scale.
        foreach (GameObject placed in GameObject.FindGameObjectsWithTag("Object"))
        {
            screen.AppendLine($"Object at {placed.transform.position}, size {placed.transform.lossyScale}");
        }
        screen.AppendLine("TCP received: " + string.Join(", ", tcp.values));
        return screen.ToString();
    }

    static string Describe(Component control)
    {
        // Case order matters: TMP_InputField is an InputField and shows its text, and anything
        // unmatched, buttons included, shows as button.
        string locked = control is Selectable selectable && !selectable.interactable ? " (not interactable)" : "";
        switch (control)
        {
            case TMP_Text text:
                return text.text;
            case InputField field:
                return field.text + locked;
            case Toggle toggle:
                return (toggle.isOn ? "on" : "off") + locked;
            case TMP_Dropdown dropdown:
                return $"{dropdown.value} of [{string.Join(", ", dropdown.options.Select(o => o.text))}]";
            default:
                return "button" + locked;
        }
    }

    // OnApplicationQuit to every script
    public void Dispose() => Application.Quit();
}
