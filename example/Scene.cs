// The example host's scene: it does the engine's part for MoveLaschamps1b. It builds a blank
// placeholder for each object the script names, a ground and a wall for the pointer to meet, calls
// Start once, and runs one frame per line of controller settings.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.XR;

/// <summary>
/// Device settings and the clock are reset for each Scene, while each one adds its own ground, wall
/// and quit handler to the engine's static collider list and quit event.
/// </summary>
public class Scene
{
    public readonly GameObject Rig = new GameObject("Rig");
    public readonly GameObject Head = new GameObject("Head");
    public readonly GameObject Texture = new GameObject("Texture");
    public readonly GameObject Normal = new GameObject("Normal");
    public readonly GameObject Pannel = new GameObject("Pannel");
    public readonly GameObject Map = new GameObject("Map");
    public readonly GameObject MapLoc = new GameObject("MapLoc");
    public readonly GameObject TextDisableConstraint = new GameObject("TextDisableConstraint");
    public readonly GameObject TextEnableConstraint = new GameObject("TextEnableConstraint");
    public readonly GameObject MyRay = new GameObject("MyRay");
    public readonly LineRenderer Ray;
    public readonly MoveLaschamps1b Script;
    public int Frame;
    public bool Quit;

    public Scene()
    {
        // Settings persist across Step calls in this static dictionary; clearing it puts every
        // device back at rest.
        InputDevices.state.Clear();
        Time.time = 0;
        // Each frame is 0.02 s. Step adds it to Time.time before Update, so the first Update sees
        // time 0.02.
        Time.deltaTime = 0.02f;
        // Program checks Quit after each frame and stops reading input once Application.Quit has
        // fired.
        Application.quitting += () => Quit = true;
        // Head is a child of Rig, so the head pose written in Step is relative to the rig and
        // moves and turns with it.
        Head.transform.SetParent(Rig.transform);
        // Of the script's objects, only Texture, TextEnableConstraint and MyRay start shown.
        foreach (GameObject hidden in new[] { Normal, Pannel, Map, MapLoc, TextDisableConstraint })
        {
            hidden.SetActive(false);
        }
        Ray = MyRay.AddComponent<LineRenderer>();
        // With its centre at y -2.5 and a height of 1, the ground's top is at y -2; it spans x and
        // z from -200 to 200.
        Box("Ground", new Vector3(0, -2.5f, 0), new Vector3(400, 1, 400));
        // The wall spans x 1.5 to 2.5, y -10 to 10 and z -5 to 5, so a ray aimed along +x from
        // near the origin meets it.
        Box("Wall", new Vector3(2, 0, 0), new Vector3(1, 20, 10));
        // Every field is filled after the component is added and before Start is invoked, so Start
        // sees them all.
        Script = Rig.AddComponent<MoveLaschamps1b>();
        Script.Eye = Head;
        Script.LeftInputSource = XRNode.LeftHand;
        Script.RightInputSource = XRNode.RightHand;
        Script.Texture = Texture;
        Script.Normal = Normal;
        Script.Pannel = Pannel;
        Script.Map = Map;
        Script.MapLoc = MapLoc;
        Script.TextDisableConstraint = TextDisableConstraint;
        Script.TextEnableConstraint = TextEnableConstraint;
        Script.MyRay = MyRay;
        Call("Start");
    }

    static void Box(string name, Vector3 position, Vector3 size)
    {
        GameObject box = new GameObject(name);
        box.transform.position = position;
        box.AddComponent<BoxCollider>().size = size;
    }

    void Call(string method)
    {
        // Start and Update are non-public, so they are found by reflection. A wrong name gives a
        // null MethodInfo, and Invoke then throws NullReferenceException.
        typeof(MoveLaschamps1b).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Script, null);
    }

    // A line holds settings NODE.USAGE=V[,V...] separated by spaces; rotations are Euler angles in
    // degrees. Settings hold until changed; the head's device pose is the head's local pose.
    public void Step(string line)
    {
        foreach (string setting in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] sides = setting.Split('=');
            string[] names = sides[0].Split('.');
            // For example, "RightHand.primary2DAxis=0.3,-1" names node RightHand and field
            // primary2DAxis. A missing '=', extra dots or an unknown usage leave field null.
            FieldInfo field = names.Length == 2 && sides.Length == 2 ? typeof(CommonUsages).GetField(names[1]) : null;
            if (field == null || !Enum.TryParse(names[0], out XRNode node))
            {
                throw new FormatException("not NODE.USAGE=V[,V...]: " + setting);
            }
            // The T of the usage's InputFeatureUsage<T> fixes how many values are needed: 1 for
            // float, 2 for Vector2, 3 otherwise.
            Type type = field.FieldType.GetGenericArguments()[0];
            float[] v = sides[1].Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            if (v.Length != (type == typeof(float) ? 1 : type == typeof(Vector2) ? 2 : 3))
            {
                throw new FormatException("wrong number of values: " + setting);
            }
            // Rotations are stored from Euler angles, so deviceRotation=0,90,0 is a 90 degree yaw.
            InputDevices.state[(node, names[1])] = type == typeof(float) ? v[0]
                : type == typeof(Vector2) ? new Vector2(v[0], v[1])
                : type == typeof(Vector3) ? new Vector3(v[0], v[1], v[2])
                : Quaternion.Euler(v[0], v[1], v[2]);
        }
        InputDevice head = InputDevices.GetDeviceAtXRNode(XRNode.Head);
        // The head pose is re-read every frame, so an unset head stays at the rig's origin with no
        // rotation.
        head.TryGetFeatureValue(CommonUsages.devicePosition, out Head.transform.localPosition);
        head.TryGetFeatureValue(CommonUsages.deviceRotation, out Head.transform.localRotation);
        Time.time += Time.deltaTime;
        Call("Update");
        Frame++;
    }

    public string Report()
    {
        GameObject[] shown = { Texture, Normal, Pannel, Map, MapLoc, TextDisableConstraint, TextEnableConstraint, MyRay };
        // Yaw is the rig's world Euler y, from 0 up to 360. The ray reads green when its start
        // colour has any green, and red otherwise.
        return string.Format(CultureInfo.InvariantCulture, "frame {0}: rig {1} yaw {2:0.0} | shown {3} | ray {4} {5} -> {6} | MapLoc {7}",
            Frame, Format(Rig.transform.position), Rig.transform.rotation.eulerAngles.y,
            string.Join(" ", shown.Where(o => o.activeSelf).Select(o => o.name)),
            Ray.startColor.g > 0 ? "green" : "red", Format(Ray.GetPosition(0)), Format(Ray.GetPosition(1)),
            Format(MapLoc.transform.position));
    }

    /// <summary>
    /// Two decimals in the invariant culture keep the output independent of the machine's locale.
    /// </summary>
    static string Format(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", v.x, v.y, v.z);
}
