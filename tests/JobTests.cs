using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine's clock, devices and quit are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    /// <summary>
    /// Builds a scene and runs one frame per line; Run() with no lines only runs Start.
    /// </summary>
    static Scene Run(params string[] lines)
    {
        Scene scene = new Scene();
        Step(scene, lines);
        return scene;
    }

    static void Step(Scene scene, params string[] lines)
    {
        foreach (string line in lines)
        {
            scene.Step(line);
        }
    }

    /// <summary>
    /// Reads a non-public instance field of the script. A wrong name gives a null FieldInfo and a
    /// NullReferenceException; a wrong T gives an InvalidCastException.
    /// </summary>
    static T Private<T>(Scene scene, string field)
    {
        return (T)typeof(MoveLaschamps1b).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(scene.Script);
    }

    static Vector3 Position(GameObject o) => o.transform.position;

    static void Near(float expected, float actual) => Assert.Equal(expected, actual, 0.001f);

    static void Near(Vector3 expected, Vector3 actual)
    {
        Near(expected.x, actual.x);
        Near(expected.y, actual.y);
        Near(expected.z, actual.z);
    }

    // The key-frame heights weighted by exp(-horizontal distance / 4 m) around the rig.
    static float PoseMean(Scene scene)
    {
        // KFposes is flat x, y, z triples, with y the height. For example, a pose 4 m away weighs
        // exp(-1), about 0.37 of one directly under the rig.
        float[] poses = Private<float[]>(scene, "KFposes");
        Vector3 at = Position(scene.Rig);
        double weights = 0;
        double heights = 0;
        for (int k = 0; k < poses.Length / 3; k++)
        {
            double weight = Math.Exp(-Math.Sqrt(Math.Pow(at.x - poses[3 * k], 2) + Math.Pow(at.z - poses[3 * k + 2], 2)) / 4);
            weights += weight;
            heights += weight * poses[3 * k + 1];
        }
        return (float)(heights / weights);
    }

    /// <summary>
    /// Any colour other than full green at both ends with no red at the start counts as red here.
    /// </summary>
    static bool Green(Scene scene) => scene.Ray.startColor.g == 1 && scene.Ray.endColor.g == 1 && scene.Ray.startColor.r == 0;

    [Fact]
    public void StartConvertsSurveyDataToSceneAxes()
    {
        Scene scene = Run();
        float[] poses = Private<float[]>(scene, "KFposes");
        Near(new Vector3(19.7943f, -1.27091f, -4.27336f), new Vector3(poses[0], poses[1], poses[2]));
        // Indices 795 to 797 hold the 266th pose, the one after 265 full triples.
        Near(new Vector3(-29.1853f, 0.534904f, 3.68063f), new Vector3(poses[795], poses[796], poses[797]));
        Near(new Vector3(-1.24f, -0.172f, -6.217f), Private<Vector3>(scene, "MapCenter"));
        Near(new Vector3(2.968f, 0f, 5.82529f), Private<Vector3>(scene, "MapOx"));
    }

    [Fact]
    public void LeftStickWalksAlongTheHeadsForwardAndRight()
    {
        // A 90 degree head yaw turns forward (0,0,1) into (1,0,0) and right (1,0,0) into (0,0,-1),
        // so the motion lands on x and negative z.
        Scene scene = Run("Head.deviceRotation=0,90,0 LeftHand.primary2DAxis=0.3,0 LeftHand.secondary2DAxis=0.5,1");
        Near(0.08f, Position(scene.Rig).x);
        Near(-0.04f, Position(scene.Rig).z);
    }

    [Fact]
    public void RightStickSidewaysSnapTurns15Degrees()
    {
        // The first and third frames each push a stick left and the second centres it. Two 15
        // degree left turns make -30, shown as 330 since eulerAngles runs from 0 to 360.
        Scene scene = Run("RightHand.primary2DAxis=-1,0.4", "RightHand.primary2DAxis=0,0", "RightHand.secondary2DAxis=-1,0");
        Near(330f, scene.Rig.transform.rotation.eulerAngles.y);
    }

    [Fact]
    public void RightStickUpOrDownStepsTheHeight()
    {
        Scene scene = Run("");
        float before = Position(scene.Rig).y;
        Step(scene, "RightHand.primary2DAxis=0.2,-1");
        Near(before - 0.1f, Position(scene.Rig).y);
    }

    [Fact]
    public void ConstraintSetsHeightToWeightedPoseMeanPlusShift()
    {
        Scene scene = new Scene();
        // The position is set before any Update, and one frame must replace height 50 with the
        // pose mean less 0.5 while leaving x and z as they are.
        scene.Rig.transform.position = new Vector3(10f, 50f, -3f);
        Step(scene, "");
        Near(new Vector3(10f, PoseMean(scene) - 0.5f, -3f), Position(scene.Rig));
    }

    [Fact]
    public void PointerIsA10mRayTilted45DegreesGreenOnTheGround()
    {
        Scene scene = Run("", "RightHand.devicePosition=0.2,0,0");
        // The rig is not turned, so the hand's local offset (0.2, 0, 0) is also its world offset.
        Vector3 start = Position(scene.Rig) + new Vector3(0.2f, 0, 0);
        Near(start, scene.Ray.GetPosition(0));
        // Ten metres at 45 degrees down is 10 sin 45 = 7.0711 down and the same forward along z.
        Near(start + new Vector3(0, -7.0711f, 7.0711f), scene.Ray.GetPosition(1));
        Assert.True(Green(scene));
        Assert.True(scene.MyRay.activeSelf);
    }

    [Fact]
    public void RightTriggerTeleportsToTheGreenTarget()
    {
        Scene scene = Run("Head.devicePosition=0.3,1.5,0");
        float eyeHeight = Position(scene.Rig).y + 1.5f;
        // A trigger frame plus three idle ones is enough, since the glide test shows the rig
        // landing on the third frame after the trigger.
        Step(scene, "RightHand.trigger=1", "", "", "");
        // The ground's top is at -2, met 45 degrees down; the head's offset is taken off.
        Near(0f, Position(scene.Rig).x);
        Near(eyeHeight + 2f, Position(scene.Rig).z);
    }

    [Fact]
    public void LeftTriggerWithNothingShownSwapsTheModels()
    {
        Scene scene = Run("LeftHand.trigger=1");
        Assert.False(scene.Texture.activeSelf);
        Assert.True(scene.Normal.activeSelf);
    }

    [Fact]
    public void LeftGripCyclesPanelThenMapThenNothing()
    {
        // Each grip press must be let go (grip=0) before the next one counts; the third press
        // hides everything again.
        Scene scene = Run("LeftHand.grip=1");
        Assert.True(scene.Pannel.activeSelf);
        Assert.False(scene.Map.activeSelf);
        Step(scene, "LeftHand.grip=0", "LeftHand.grip=1");
        Assert.False(scene.Pannel.activeSelf);
        Assert.True(scene.Map.activeSelf);
        Assert.True(scene.MapLoc.activeSelf);
        Step(scene, "LeftHand.grip=0", "LeftHand.grip=1");
        Assert.False(scene.Pannel.activeSelf);
        Assert.False(scene.Map.activeSelf);
        Assert.False(scene.MapLoc.activeSelf);
    }

    [Fact]
    public void LeftTriggerOnThePanelSwitchesTheConstraint()
    {
        // Grip shows the panel in the first frame, so the trigger in the second turns the
        // constraint off instead of swapping the models.
        Scene scene = Run("LeftHand.grip=1", "LeftHand.trigger=1");
        Assert.False(Private<bool>(scene, "WithConstraint"));
        Assert.True(scene.TextDisableConstraint.activeSelf);
        Assert.False(scene.TextEnableConstraint.activeSelf);
        Assert.True(scene.Texture.activeSelf);
        Step(scene, "LeftHand.trigger=0", "LeftHand.trigger=1");
        Assert.True(Private<bool>(scene, "WithConstraint"));
        Assert.False(scene.TextDisableConstraint.activeSelf);
        Assert.True(scene.TextEnableConstraint.activeSelf);
    }

    [Fact]
    public void PanelAndMapFollowTheLeftHandLevelWithItsYaw()
    {
        // Pushing the right stick right turns the rig 15 degrees, which moves the hand's offset
        // (1,0,0) to Euler(0,15,0) times it. The expected yaw of 45 is the hand's 30 plus the
        // rig's 15.
        Scene scene = Run("RightHand.primary2DAxis=1,0 LeftHand.devicePosition=1,0,0 LeftHand.deviceRotation=-30,30,0 LeftHand.grip=1");
        Vector3 hand = Position(scene.Rig) + Quaternion.Euler(0, 15, 0) * new Vector3(1, 0, 0);
        Near(hand, Position(scene.Pannel));
        Near(new Vector3(20, 45, 0), scene.Pannel.transform.rotation.eulerAngles);
        Step(scene, "LeftHand.grip=0", "LeftHand.grip=1");
        Near(hand, Position(scene.Map));
        Near(new Vector3(290, 45, 0), scene.Map.transform.rotation.eulerAngles);
    }

    [Fact]
    public void MapLocShowsTheRigProjectedOntoTheMapAxes()
    {
        Scene scene = new Scene();
        scene.Rig.transform.position = new Vector3(10f, 0f, -3f);
        Step(scene, "LeftHand.grip=1", "LeftHand.grip=0", "LeftHand.grip=1");
        Vector3 fromCenter = Position(scene.Rig) - new Vector3(-1.24f, -0.172f, -6.217f);
        float x = Vector3.Dot(new Vector3(2.968f, 0f, 5.82529f), fromCenter);
        // (5.825, 0, -2.968) is MapOx turned 90 degrees in the horizontal plane, as (z, -x), so x
        // and y are the rig's coordinates along the map's two axes.
        float y = Vector3.Dot(new Vector3(5.825f, 0f, -2.968f), fromCenter);
        // Both are scaled by 0.01, with x negated and y divided by 0.7, then placed in the map's
        // own frame.
        Near(scene.Map.transform.TransformPoint(-0.01f * x, 0f, 0.01f * y / 0.7f), Position(scene.MapLoc));
    }

    [Fact]
    public void BothTriggersQuit()
    {
        Scene scene = Run("LeftHand.trigger=1");
        Assert.False(scene.Quit);
        // The left trigger still holds from the first line, so both triggers are down in the
        // second frame.
        Step(scene, "RightHand.trigger=1");
        Assert.True(scene.Quit);
    }

    [Fact]
    public void StickInsideTheDeadZoneDoesNotWalk()
    {
        // Left-hand axes at no more than 0.19 and 0.15 must leave the rig where it is.
        Scene scene = Run("LeftHand.primary2DAxis=0.19,-0.19 LeftHand.secondary2DAxis=-0.15,0.1");
        Near(0f, Position(scene.Rig).x);
        Near(0f, Position(scene.Rig).z);
    }

    [Fact]
    public void HeldTriggerGripOrStickActsOnce()
    {
        // The empty second line keeps the trigger and stick held, so one swap and one 15 degree
        // turn are expected, not two.
        Scene scene = Run("LeftHand.trigger=1 RightHand.primary2DAxis=1,0", "");
        Assert.False(scene.Texture.activeSelf);
        Near(15f, scene.Rig.transform.rotation.eulerAngles.y);
        float height = Position(scene.Rig).y;
        // The stick held up over two frames steps the height once by 0.1, and grip held for three
        // frames shows only the panel.
        Step(scene, "RightHand.primary2DAxis=0,1", "", "LeftHand.grip=1", "", "");
        Near(height + 0.1f, Position(scene.Rig).y);
        Assert.True(scene.Pannel.activeSelf);
        Assert.False(scene.Map.activeSelf);
    }

    [Fact]
    public void RayOnTheWallOrOutOfReachIsRedAndDoesNotTeleport()
    {
        // Turned to the wall, then tilted 10 degrees down: the ground lies about 14 m off.
        Scene scene = Run("", "RightHand.deviceRotation=0,90,0");
        Vector3 before = Position(scene.Rig);
        Assert.False(Green(scene));
        // The trigger is pressed while aimed at the wall, then released as the hand tilts down;
        // the ray stays red in both poses.
        Step(scene, "RightHand.trigger=1", "", "", "", "RightHand.trigger=0 RightHand.deviceRotation=-35,0,0");
        Assert.False(Green(scene));
        Step(scene, "RightHand.trigger=1", "", "", "");
        // A red ray leaves the rig where it was, and the ray stays shown because no glide began.
        Near(before, Position(scene.Rig));
        Assert.True(scene.MyRay.activeSelf);
    }

    [Fact]
    public void GlideIsPartWayAfterOneFrameAndLandsExactly()
    {
        Scene scene = Run("", "RightHand.trigger=1");
        Vector3 from = Private<Vector3>(scene, "Location1");
        Vector3 to = Private<Vector3>(scene, "Location2");
        Step(scene, "");
        Assert.False(scene.MyRay.activeSelf);
        // One frame after the trigger, the rig has covered 40% of the way in z.
        Near(from.z + 0.4f * (to.z - from.z), Position(scene.Rig).z);
        Step(scene, "", "");
        // Exact equality means the last glide frame must set the end point itself rather than only
        // approach it.
        Assert.Equal(to.x, Position(scene.Rig).x);
        Assert.Equal(to.z, Position(scene.Rig).z);
        Assert.False(Private<bool>(scene, "Interpolate"));
        Step(scene, "");
        Assert.True(scene.MyRay.activeSelf);
    }

    [Fact]
    public void ConstraintKeepsShiftOverThePoseMeanAndOffKeepsTheMovedHeight()
    {
        Scene scene = Run("RightHand.primary2DAxis=0,1", "RightHand.primary2DAxis=0,0 RightHand.trigger=1", "", "", "");
        // One stick-up step turns the -0.5 shift into -0.4, and that shift holds after the
        // teleport.
        Near(PoseMean(scene) - 0.4f, Position(scene.Rig).y);
        // Grip shows the panel, the left trigger turns the constraint off, and a fresh stick-up
        // raises the height by another 0.1.
        Step(scene, "LeftHand.grip=1 RightHand.trigger=0", "LeftHand.trigger=1", "RightHand.primary2DAxis=0,1");
        float stepped = Position(scene.Rig).y;
        Near(PoseMean(scene) - 0.3f, stepped);
        Step(scene, "RightHand.primary2DAxis=0,0", "", "");
        // With the constraint off, the height stays exactly as stepped over later frames.
        Assert.Equal(stepped, Position(scene.Rig).y);
        Step(scene, "RightHand.trigger=1", "", "", "", "");
        // Off, the teleport leaves the rig on the ground's top (-2), raised by the 0.2 stepped.
        Near(-1.8f, Position(scene.Rig).y);
    }
}
