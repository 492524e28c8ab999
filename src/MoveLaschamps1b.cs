/*
 * Moves an XR rig from the headset and two controllers and keeps its height on a surface defined
 * by a fixed list of points. Start converts the map vectors and every point from the source axis
 * order into Unity axes once; Update then reads the controllers every frame to move with the
 * sticks, snap-turn, step the height offset, teleport along a ray, and cycle a panel/map overlay.
 * The height constraint runs after the move, turn and teleport steps in the same frame, so it
 * overrides their vertical result whenever it is on. Each button acts only on its press edge,
 * using a stored previous-frame flag.
 */
using UnityEngine;
using UnityEngine.XR;

public class MoveLaschamps1b : MonoBehaviour
{
    public GameObject Eye;
    public XRNode LeftInputSource;
    public XRNode RightInputSource;
    /// <summary>
    /// Previous-frame pressed states; each action fires only when the current state is true and the
    /// stored one is false, so holding a button does not repeat it.
    /// </summary>
    bool OldRotate = false;
    bool OldShift = false;
    bool OldConstraint = false;
    bool WithConstraint = true;
    /// <summary>
    /// Vertical offset added to the constrained height; each stick step changes it by 0.1, e.g. two
    /// up steps take it from -0.5 to -0.3.
    /// </summary>
    float Shift = -0.50f;
    /// <summary>
    /// Starting value of Shift; the teleport target adds Shift minus this value, so the target
    /// height includes only the steps taken since start.
    /// </summary>
    float ShiftInit = -0.50f;
    public GameObject Texture;
    public GameObject Normal;
    bool WithTexture = true;
    bool OldTexture = false;
    public GameObject Pannel;
    public GameObject TextDisableConstraint;
    public GameObject TextEnableConstraint;
    // 0: nothing
    // 1: Pannel
    // 2: Map
    bool OldPannel = false;
    /// <summary>
    /// Cycled by the left grip through 0, 1, 2 and back to 0; it also decides what the left trigger
    /// toggles.
    /// </summary>
    int WithPannel = 0;
    public GameObject Map;
    public GameObject MapLoc;
    public GameObject MyRay;
    bool OldTeleport = false;

    // Values to change
    // 3D Map
    // Position of the Map in the Scene frame
    Vector3 MapCenter = new Vector3(1.24f,6.217f,-0.172f);
    /// <summary>
    /// Axis vectors of the map; Update projects the rig position onto them with dot products, so
    /// they hold scale as well as direction.
    /// </summary>
    Vector3 MapOx = new Vector3(-2.968f,-5.82529f,0f);
    Vector3 MapOy = new Vector3(-5.825f,2.968f,0f);
    /// <summary>
    /// Reorders axes as (x, y, z) to (-x, z, -y); for example (1, 2, 3) becomes (-1, 3, -2). It is
    /// applied once per vector in Start and must not be applied twice.
    /// </summary>
    Vector3 Convert(Vector3 In)
    {
	return new Vector3(-In.x, In.z, -In.y);
    }
    
    // Interpolation
    bool Interpolate = false;
    /// <summary>
    /// Teleport duration in seconds; the rig slides from its old to its new place over this time
    /// instead of jumping.
    /// </summary>
    float dTime = 0.05f;
    Vector3 Location1;
    Vector3 Location2;
    float Time1;
    float Time2;
    
    /// <summary>
    /// Number of points in KFposes; the array must hold exactly three floats per point, read as x,
    /// y, z.
    /// </summary>
    int NbPoses = 266;
    
    /// <summary>
    /// Flat list of points, three floats each; after Start converts them, their x and z place them
    /// on the ground and y gives the height used by the constraint.
    /// </summary>
    float[] KFposes = {-19.7943f,4.27336f,-1.27091f,-17.7398f,4.35779f,-1.05267f,-15.5467f,4.52044f,-0.562686f,-13.4682f,4.23859f,-0.109704f,-11.2656f,3.57405f,0.366279f,-8.73962f,2.19625f,0.547174f,-6.08252f,1.00687f,0.700867f,-3.8824f,0.632133f,0.819412f,-2.09007f,1.1531f,0.921975f,-0.906865f,1.72567f,0.94721f,0.0833995f,2.64151f,0.929652f,0.983663f,3.72498f,0.899858f,1.63267f,5.00989f,0.851071f,1.96773f,6.4176f,0.816647f,2.29784f,7.8221f,0.741939f,2.46172f,9.07064f,0.760692f,2.78113f,10.4121f,0.775391f,3.69911f,11.5508f,0.741716f,4.72184f,12.6749f,0.686593f,5.06469f,14.0347f,0.602161f,4.87784f,15.6031f,0.467027f,4.48262f,17.1507f,0.345233f,4.26043f,18.6809f,0.194063f,4.11352f,20.1774f,-0.0114985f,3.94696f,21.5059f,-0.203926f,3.66303f,22.7553f,-0.263609f,3.10817f,24.1561f,-0.415825f,2.26946f,25.387f,-0.550402f,1.41381f,26.6277f,-0.739235f,0.524761f,27.5889f,-0.904514f,-0.364468f,28.5403f,-1.07017f,-1.30215f,29.4749f,-1.27269f,-2.28553f,30.3887f,-1.50152f,-3.15869f,31.2275f,-1.69963f,-3.88382f,32.0231f,-1.85904f,-4.5673f,32.5396f,-2.09273f,-5.41989f,33.1571f,-2.46848f,-6.23947f,33.7804f,-2.96512f,-7.40189f,34.3766f,-3.27363f,-9.38438f,34.151f,-3.2978f,-11.9525f,32.0195f,-3.11778f,-14.6049f,29.2587f,-2.89994f,-17.4394f,26.3955f,-2.72197f,-21.0497f,23.6324f,-2.72491f,-25.0564f,21.2735f,-2.80377f,-27.3813f,17.9708f,-2.54877f,-27.679f,14.7864f,-2.25187f,-27.2409f,12.1128f,-2.03192f,-26.3402f,9.2942f,-1.75109f,-25.2784f,6.71989f,-1.52625f,-22.6104f,4.7658f,-1.30167f,-19.0121f,4.27005f,-1.2098f,-16.4837f,4.51869f,-0.779745f,-14.4885f,4.48518f,-0.343195f,-12.7711f,4.12972f,0.128167f,-10.9016f,3.32673f,0.37493f,-8.46224f,2.10137f,0.521676f,-5.86784f,0.341636f,0.747775f,-3.80201f,-1.08111f,0.91043f,-2.79683f,-2.42264f,1.04522f,-2.14297f,-3.77157f,1.18312f,-2.143f,-5.47762f,1.2324f,-2.55415f,-6.99285f,1.28072f,-3.01147f,-8.3274f,1.33459f,-3.40601f,-9.52919f,1.36563f,-3.81491f,-10.5149f,1.42252f,-4.30803f,-11.3492f,1.41165f,-4.79597f,-11.9233f,1.42934f,-5.42845f,-12.4803f,1.4256f,-6.33578f,-12.7037f,1.37853f,-7.31072f,-12.507f,1.33466f,-8.13911f,-12.0846f,1.24879f,-8.87669f,-11.3985f,1.19091f,-9.55297f,-10.5455f,1.09459f,-9.91824f,-9.45761f,1.03498f,-9.91364f,-8.34295f,0.966829f,-9.78747f,-7.38827f,0.904146f,-9.36198f,-6.49224f,0.917074f,-8.65298f,-5.71138f,0.883338f,-7.6551f,-5.13131f,0.903633f,-6.40795f,-5.04485f,0.967044f,-5.20243f,-5.56063f,1.06803f,-4.38692f,-6.49627f,1.15577f,-4.00111f,-7.71587f,1.2394f,-3.74748f,-8.89401f,1.31613f,-3.75775f,-9.98858f,1.37892f,-4.13956f,-11.1214f,1.41418f,-4.39799f,-12.188f,1.46229f,-4.43286f,-13.2961f,1.52765f,-4.56276f,-14.3387f,1.55927f,-4.71809f,-15.5039f,1.61689f,-4.84737f,-16.6216f,1.68469f,-5.17663f,-17.8766f,1.74247f,-5.75979f,-19.196f,1.83619f,-6.54758f,-20.1906f,1.84245f,-8.08728f,-20.8026f,1.60351f,-9.38118f,-22.2359f,1.51535f,-10.9803f,-23.8636f,1.45649f,-13.4469f,-24.4034f,1.3867f,-15.129f,-22.6222f,1.21181f,-16.0458f,-19.8055f,0.926926f,-17.1681f,-17.035f,0.691725f,-18.1712f,-14.2334f,0.382942f,-19.1194f,-11.5889f,0.138359f,-19.9895f,-8.99953f,-0.0607822f,-20.9943f,-6.30936f,-0.331455f,-21.9704f,-3.61388f,-0.578894f,-22.9871f,-0.840992f,-0.829652f,-24.4912f,1.78839f,-1.08549f,-27.7531f,3.11463f,-1.4314f,-30.8501f,1.36786f,-1.54263f,-31.3406f,-2.45006f,-1.34515f,-30.8753f,-4.77095f,-1.01961f,-30.3252f,-7.1461f,-0.893253f,-27.5604f,-7.90268f,-0.634942f,-24.3923f,-7.37214f,-0.445368f,-22.4389f,-5.26264f,-0.481519f,-22.1847f,-2.36428f,-0.660498f,-22.4552f,0.926054f,-0.964368f,-21.0011f,3.47279f,-1.2238f,-17.862f,4.26951f,-1.03549f,-15.5199f,4.37577f,-0.584106f,-13.5904f,4.36173f,-0.159941f,-11.6396f,3.68706f,0.33495f,-8.98368f,2.33202f,0.516628f,-5.95288f,0.631898f,0.733642f,-3.45375f,-1.12005f,0.924864f,-1.54226f,-2.48922f,1.14525f,0.0706112f,-3.30834f,1.26871f,1.39559f,-4.14495f,1.34106f,2.88122f,-4.57499f,1.37547f,4.54042f,-4.85896f,1.41019f,6.47838f,-5.05427f,1.39578f,8.42109f,-5.19688f,1.42284f,10.624f,-5.74204f,1.45393f,12.4594f,-6.82229f,1.46728f,14.7933f,-7.78078f,1.46305f,17.5672f,-9.92585f,1.52455f,18.7125f,-13.1154f,1.72536f,18.477f,-16.4968f,2.02482f,17.7972f,-19.6874f,2.31284f,17.1803f,-22.8067f,2.55774f,14.7715f,-25.1747f,2.70821f,11.462f,-23.9471f,2.61517f,9.5676f,-22.0776f,2.51855f,6.09374f,-21.1f,2.43971f,3.35953f,-20.9029f,2.35929f,0.845998f,-20.6932f,2.23945f,-1.296f,-20.2898f,2.11012f,-3.19028f,-20.3196f,2.02435f,-4.74135f,-20.1635f,1.90064f,-5.63632f,-19.5818f,1.84531f,-5.31988f,-18.338f,1.77815f,-4.85946f,-17.0899f,1.72433f,-4.66398f,-15.9393f,1.65772f,-4.5376f,-14.8199f,1.60446f,-4.49262f,-13.717f,1.56324f,-4.40419f,-12.5592f,1.48107f,-4.28709f,-11.4533f,1.42933f,-3.93379f,-10.497f,1.42341f,-3.76634f,-9.85348f,1.39689f,-3.38534f,-9.08926f,1.36445f,-2.92696f,-8.12057f,1.34114f,-2.38486f,-7.26868f,1.33611f,-1.57443f,-6.54087f,1.30754f,-0.451743f,-5.85942f,1.32266f,1.00416f,-5.56917f,1.35366f,2.29531f,-5.15868f,1.38f,3.52159f,-4.97635f,1.37721f,5.19307f,-5.23487f,1.40546f,6.92101f,-5.26333f,1.42995f,9.15218f,-5.38049f,1.45641f,11.1977f,-5.96986f,1.46434f,13.2848f,-7.07599f,1.48427f,16.0399f,-8.07332f,1.46964f,19.7081f,-8.6658f,1.36963f,23.0586f,-8.56231f,1.26162f,26.1348f,-7.01881f,1.04636f,28.6828f,-4.41638f,0.656775f,30.7914f,-1.47305f,0.235056f,32.79f,1.70706f,-0.177332f,34.7811f,4.46383f,-0.596772f,36.6545f,7.1834f,-0.966233f,38.4136f,9.91327f,-1.38776f,39.895f,12.5038f,-1.7775f,41.4718f,15.0305f,-2.17131f,42.9047f,17.7037f,-2.56523f,44.2565f,20.539f,-3.00278f,45.0668f,23.1765f,-3.46034f,45.2102f,25.5857f,-3.82309f,47.3313f,27.8625f,-4.23794f,49.7202f,30.6958f,-4.67825f,51.4509f,33.9048f,-5.17483f,52.9892f,37.3945f,-5.6297f,54.2961f,41.0459f,-6.01965f,54.6755f,43.938f,-6.3726f,52.6674f,45.5524f,-6.59635f,49.6873f,45.5265f,-6.55457f,46.7415f,45.2972f,-6.43371f,43.2881f,45.4346f,-6.33025f,39.5709f,45.9063f,-6.2398f,35.1083f,46.8374f,-6.16664f,30.3864f,47.8771f,-6.15945f,25.8064f,49.0409f,-6.16514f,21.5522f,49.3365f,-6.04352f,17.6083f,49.2207f,-5.87846f,13.853f,49.1539f,-5.73793f,10.2566f,48.8516f,-5.53471f,6.93995f,48.1434f,-5.32828f,3.79527f,47.1354f,-5.03729f,0.874062f,45.3853f,-4.68683f,-1.93223f,43.3633f,-4.3617f,-4.18152f,41.2708f,-4.04745f,-6.1652f,38.9244f,-3.75599f,-8.21042f,36.6948f,-3.53088f,-10.3692f,33.8897f,-3.24664f,-12.7621f,31.0489f,-3.0648f,-15.4445f,28.3113f,-2.82591f,-18.9001f,25.8798f,-2.772f,-22.7877f,23.3233f,-2.76952f,-26.4664f,20.3623f,-2.77019f,-27.6122f,16.7904f,-2.41148f,-27.474f,13.6457f,-2.16965f,-26.8728f,10.6781f,-1.88724f,-25.7734f,7.52737f,-1.60421f,-24.7277f,4.41968f,-1.34207f,-23.6769f,1.19664f,-1.04855f,-22.5458f,-1.76555f,-0.72427f,-21.7318f,-4.48321f,-0.518169f,-20.8607f,-7.22859f,-0.252685f,-19.9675f,-9.90324f,0.00469336f,-19.0964f,-12.5124f,0.217947f,-18.7853f,-15.375f,0.432731f,-19.027f,-18.864f,0.682231f,-18.6495f,-22.5851f,0.970053f,-17.08f,-25.8646f,1.35892f,-15.0209f,-28.7975f,1.70925f,-13.6052f,-31.2556f,1.95325f,-12.4948f,-33.9373f,2.28663f,-12.1583f,-37.0676f,2.50945f,-11.6855f,-41.0947f,2.89097f,-9.55376f,-44.3006f,3.28391f,-7.43023f,-46.6704f,3.68439f,-5.72094f,-48.62f,3.96659f,-3.8843f,-50.3891f,4.24606f,-2.4929f,-52.3306f,4.51346f,-0.507293f,-54.3007f,4.77124f,2.29236f,-55.738f,5.03972f,5.84618f,-56.2174f,5.26007f,9.39527f,-54.452f,5.24583f,11.4405f,-50.9189f,4.94521f,12.2884f,-47.0555f,4.5449f,12.7691f,-43.5036f,4.20946f,13.8819f,-39.7816f,3.87396f,14.985f,-35.7919f,3.54213f,16.0344f,-31.5773f,3.22967f,16.991f,-27.2989f,2.94594f,17.5799f,-23.6548f,2.62569f,17.6369f,-20.3942f,2.39395f,17.2924f,-17.3927f,2.09824f,16.8397f,-13.9063f,1.83781f,18.012f,-10.8039f,1.58367f,21.3411f,-9.09807f,1.33428f,24.544f,-7.91588f,1.20515f,27.1808f,-6.13955f,0.928087f,29.1853f,-3.68063f,0.534904f};    
    
    /// <summary>
    /// Converts the map frame and every point in place, so Start must run before any Update reads
    /// them.
    /// </summary>
    void Start()
    {
	// Convert map 
	MapCenter = Convert(MapCenter);
	MapOx = Convert(MapOx);
	MapOy = Convert(MapOy);
	// Convert Key-frame poses
	for(int i = 0; i < NbPoses; i++)
	{
	    Vector3 temp = Convert(new Vector3(
		KFposes[3*i],
		KFposes[3*i+1],
		KFposes[3*i+2]));
	    KFposes[3*i] = temp.x;
	    KFposes[3*i+1] = temp.y;
	    KFposes[3*i+2] = temp.z;
	}
    }
    
    /// <summary>
    /// Runs every frame in a fixed order: quit check, stick movement, texture toggle, turn and
    /// height steps, teleport ray, interpolation, height constraint, constraint toggle, panel
    /// cycling and panel placement.
    /// </summary>
    void Update()
    {
	// For the headset ad the controllers
	var leftHandDevice = InputDevices.GetDeviceAtXRNode(LeftInputSource);
	var rightHandDevice = InputDevices.GetDeviceAtXRNode(RightInputSource);
	
	// Quit (both triggers)
	float triggerValueL;
	float triggerValueR;
	leftHandDevice.TryGetFeatureValue(CommonUsages.trigger, out triggerValueL);
	rightHandDevice.TryGetFeatureValue(CommonUsages.trigger, out triggerValueR);
	// Holding both triggers past half travel quits; the same trigger values also feed the texture
	// or constraint toggle and the teleport.
	if(0.5 < triggerValueL && 0.5 < triggerValueR)
	{
	    Application.Quit();
	}
	
	// dt
	var dt = 4f * Time.deltaTime;
	
	// Move along the view direction
	// Primary = Left joystick, secondary, Right
	Vector2 joystickL;
	leftHandDevice.TryGetFeatureValue(CommonUsages.primary2DAxis, out joystickL);
	Vector2 joystickR;
	leftHandDevice.TryGetFeatureValue(CommonUsages.secondary2DAxis, out joystickR);
	// Uses whichever stick is pushed further, so either axis can drive movement.
	if( joystickL.sqrMagnitude < joystickR.sqrMagnitude){ joystickL = joystickR; }
	
	// Dead zone of 0.2 on either axis; smaller stick noise does not move the rig.
	if( 0.2 < Mathf.Abs(joystickL.x) || 0.2 < Mathf.Abs(joystickL.y) )
	{
	    // Moves along the headset's forward and right directions, so pushing forward also climbs
	    // or descends if the head is pitched; the constraint below may then reset the height.
	    transform.position += dt*Eye.transform.forward * joystickL.y;		
	    transform.position += dt*Eye.transform.right * joystickL.x;
	}
	
	// Activate with Texture or not
	if(WithPannel == 0)
	{
	    float triggerValue;
	    leftHandDevice.TryGetFeatureValue(CommonUsages.trigger, out triggerValue);
	    // Only active while no panel or map is shown; in state 1 the same trigger toggles the
	    // constraint instead.
	    bool ButTexture = 0.5 < triggerValue;
	    if(!OldTexture && ButTexture)
	    {
		WithTexture = !WithTexture;
		Texture.SetActive(WithTexture);
		Normal.SetActive(!WithTexture);
	    }
	    OldTexture = ButTexture;
	}
	
	// Turn left or right, Why not.
	float angle = 15f;
	float Shifting = 0.1f;
	
	rightHandDevice.TryGetFeatureValue(CommonUsages.primary2DAxis, out joystickL);
	rightHandDevice.TryGetFeatureValue(CommonUsages.secondary2DAxis, out joystickR);
	if( joystickL.sqrMagnitude < joystickR.sqrMagnitude){ joystickL = joystickR; }
	
	// Counts as a turn only when x is past 0.5 and more than twice |y|, e.g. (0.8, 0.3) turns but
	// (0.6, 0.4) does not.
	bool ButRotate = 0.5 < Mathf.Abs(joystickL.x) && 2f*Mathf.Abs(joystickL.y) < Mathf.Abs(joystickL.x);
	if(!OldRotate && ButRotate)
	{
	    if(joystickL.x < 0){ angle = -angle; }
	    Quaternion my_rot = Quaternion.Euler(0f, angle,0f);
	    // Pre-multiplying turns the rig about the world vertical axis, 15 degrees per press.
	    transform.rotation = my_rot * transform.rotation;
	}
	OldRotate = ButRotate;
	
	// A height step needs |y| past 0.5 and more than three times |x|, so diagonal pushes between
	// the turn and step zones do nothing.
	bool ButShift = 0.5 < Mathf.Abs(joystickL.y) && 3f*Mathf.Abs(joystickL.x) < Mathf.Abs(joystickL.y);
	if(!OldShift && ButShift)
	{
	    if(joystickL.y < 0){ Shifting = -Shifting; }
	    Shift += Shifting;
	    // Moves the rig at once and also stores the step in Shift, so the constraint keeps the new
	    // height on later frames.
	    transform.position += Shifting * Vector3.up;
	}
	OldShift = ButShift;
	
	// Teleport
	float dist = 10f;
	Quaternion rotationR;
	rightHandDevice.TryGetFeatureValue(CommonUsages.deviceRotation, out rotationR);
	// Tilts the ray 45 degrees about the controller's local x axis before taking its forward
	// direction.
	Vector3 directionR = rotationR * Quaternion.Euler(45,0,0) * Vector3.forward;
	Vector3 positionR;
	rightHandDevice.TryGetFeatureValue(CommonUsages.devicePosition, out positionR);
	
	// Shift of the head
	Vector3 ShiftHead = gameObject.transform.GetChild(0).position - transform.position;
	
	positionR = transform.TransformPoint(positionR) + ShiftHead;
	directionR = transform.TransformDirection(directionR);
	LineRenderer lr = MyRay.GetComponentInChildren(typeof(LineRenderer), true) as LineRenderer;
	
	lr.SetPosition(0, positionR);
	lr.SetPosition(1, positionR + dist * directionR);
	
	float teleportValue;
	rightHandDevice.TryGetFeatureValue(CommonUsages.trigger, out teleportValue);
	bool ButTeleport = 0.5 < teleportValue;
	// Hides the ray while a teleport slide is in progress.
	MyRay.SetActive(!Interpolate);
	
	// Raycast 
	RaycastHit hit;
	// Accepts only hits within 10 units whose surface normal is close to vertical (dot with up
	// above 0.7); the ray turns green on a valid hit and red otherwise.
	if( Physics.Raycast(positionR, directionR, out hit, dist) && 0.7 < Vector3.Dot(hit.normal, Vector3.up) )
	{
	    lr.startColor = new Color(0,1,0,0.5f);
	    lr.endColor = new Color(0,1,0,0.5f);
	    
	    if(!OldTeleport && ButTeleport)
	    {
		Location1 = transform.position;
		Time1 = Time.time;
		
		// Target is the hit point, raised by the height steps taken since start and moved back by
		// the head offset so the child, not the rig origin, lands on the hit point.
		Location2 = positionR + hit.distance * directionR
		    + (Shift - ShiftInit) * Vector3.up
		    - ShiftHead;

		Time2 = Time1 + dTime;
		Interpolate = true;
	    }
	}
	else
	{
	    lr.startColor = new Color(1,0,0,0.5f);
	    lr.endColor = new Color(1,0,0,0.5f);
	}
	
	OldTeleport = ButTeleport;
	
	if(Interpolate)
	{
	    // Fraction of the slide done; for example 0.025 s into a 0.05 s slide gives mu = 0.5 and
	    // the rig sits halfway.
	    float mu = (Time.time - Time1) / (Time2 - Time1);
	    // Snaps exactly to the target and ends the slide once the time is up, so rounding cannot
	    // leave the rig short.
	    if( 1 <= mu )
	    {
		transform.position = Location2;
		Interpolate = false;
	    }
	    else
	    {
		transform.position = (1 - mu)*Location1 + mu * Location2;
	    }
	}

	// Constraint
	if(WithConstraint)
	{
	    float D = 4f;
	    double s1 = 0;
	    double s2 = 0;

	    float ox = transform.position.x;
	    
	    float oz = transform.position.z;
	    
	    for(int k = 0; k < NbPoses; k++)
	    {
		float xk = KFposes[3*k];
		float yk = KFposes[3*k+1];
		float zk = KFposes[3*k+2];
		
		// Distance uses only x and z, so the current height does not change the weights.
		float distK = Mathf.Sqrt((ox-xk)*(ox-xk) + (oz-zk)*(oz-zk));
		
		distK = Mathf.Exp(-distK/D);
		
		s2 += distK;
		s1 += distK * yk;
	    }
	    // Keeps x and z, replacing only y, then adds Shift so manual height steps persist.
	    Vector3 pos = new Vector3(ox, (float)(s1/s2 + Shift), oz);
	    transform.position = pos;
	}
	
	// Turn or not the constraint
	if(WithPannel == 1)
	{
	    float triggerValue;
	    leftHandDevice.TryGetFeatureValue(CommonUsages.trigger, out triggerValue);
	    bool ButConstraint = 0.5 < triggerValue;
	    if(!OldConstraint && ButConstraint)
	    {
		WithConstraint = !WithConstraint;
		TextDisableConstraint.SetActive(!WithConstraint);
		TextEnableConstraint.SetActive(WithConstraint);
	    }
	    OldConstraint = ButConstraint;
	}

	// Write in the pannel: grip
	float GripValue;
	leftHandDevice.TryGetFeatureValue(CommonUsages.grip, out GripValue);
	bool ButPannel = 0.5 < GripValue;
	if(!OldPannel && ButPannel)
	{
	    // Each grip press advances the state: 0 shows nothing, 1 shows the panel, 2 hides the
	    // panel and shows the map and its marker.
	    WithPannel = (WithPannel + 1)%3;
	    if(WithPannel == 0)
	    {
		Map.SetActive(false);
		MapLoc.SetActive(false);
	    }
	    else if(WithPannel == 1)
	    {
		Pannel.SetActive(true);
	    }
	    else
	    {
		Pannel.SetActive(false);
		Map.SetActive(true);
		MapLoc.SetActive(true);
	    }
	}
	OldPannel = ButPannel;
	
	if(0 < WithPannel)
	{
	    Quaternion rotation;
	    leftHandDevice.TryGetFeatureValue(CommonUsages.deviceRotation, out rotation);
	    // Applies the same 45-degree tilt as the ray; only the resulting yaw is used below, so the
	    // panel turns with the hand but keeps a fixed pitch.
	    rotation*= Quaternion.Euler(45,0,0);
	    Vector3 euler = rotation.eulerAngles;
	    Vector3 position;
	    leftHandDevice.TryGetFeatureValue(CommonUsages.devicePosition, out position);
	    // Shift of the head
	    ShiftHead = gameObject.transform.GetChild(0).position - transform.position;
	    position = transform.TransformPoint(position) + ShiftHead;
	    Pannel.transform.position = position;
	    // Panel and map sit at the left hand, following the rig's rotation plus the hand's yaw;
	    // they are pitched 20 and -70 degrees.
	    Pannel.transform.rotation = transform.rotation * Quaternion.Euler(20, euler.y,0);
	    Map.transform.position = position;
	    Map.transform.rotation = transform.rotation * Quaternion.Euler(-70, euler.y,0);
	    
	    // Show the location on the map
	    Vector3 Loc = transform.position;
	    // Projects the rig's offset from the map centre onto the two map axes to get map
	    // coordinates.
	    float x = Vector3.Dot(MapOx, Loc - MapCenter);
	    float y = Vector3.Dot(MapOy, Loc - MapCenter);
	    // Scales those coordinates into the map's local frame, flipping x and stretching y by
	    // 1/0.7, so the marker follows the rig on the map.
	    Loc = Map.transform.TransformPoint(-0.01f * x, 0f, 0.01f * y/0.7f);
	    MapLoc.transform.position = Loc;
	}
    }
}
