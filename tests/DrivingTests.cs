/*
 * Drives CarControl through a loaded Game scene and checks the wheel colliders, audio and texts
 * the game sets from held keys. StartLevel resets the statics the scene reads (driveable flag,
 * time scale, keys, level and mode), loads the scene and runs one step, and then returns the
 * object named "Car". Each test then sets keys with Hold, or calls the car's brake methods, and
 * advances time with PlayerLoop.Run before it asserts. Every test here begins with StartLevel,
 * because the statics carry over from test to test.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in and the game keep their state in statics, as Unity does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DrivingTests
{
    // Starts a level in the Game scene as the host lays it out, and returns the car.
    internal static CarControl StartLevel(int level = 1, bool easy = true)
    {
        // A previous test may leave these set, for example StopCar clears IsDriveable, and statics
        // keep their values across scene loads.
        CarControl.IsDriveable = true;
        Time.timeScale = 1;
        // Releases every key before the load, so keys held by the previous test do not reach the
        // new level's first frame.
        Hold();
        GameManager.currentLevel = level;
        GameManager.isEasy = easy;
        GameScene.Load();
        // One 0.02 s step runs the scene's start-up, so the car and the other named objects exist
        // before Find looks for them.
        PlayerLoop.Run(0.02f);
        return GameObject.Find("Car").GetComponent<CarControl>();
    }

    // Holds these keys down, and only these, as a player would.
    internal static void Hold(params KeyCode[] keys)
    {
        // Sets every KeyCode, not only the given ones, so keys from an earlier Hold are released;
        // Hold() with no arguments releases all of them.
        foreach (var key in Enum.GetValues<KeyCode>())
            Input.SetKey(key, keys.Contains(key));
    }

    // The front and rear wheels' sideways stiffness as the Car prefab holds them.
    static (float, float) OwnGrip()
    {
        // Reads the prefab resource rather than the live car, because the handbrake overwrites the
        // live wheels' stiffness; these are the values a release must restore.
        var prefab = ((GameObject)Resources.Load("Car_1", typeof(GameObject))).GetComponent<CarControl>();
        return (prefab.Wheel_FL.sidewaysFriction.stiffness, prefab.Wheel_RL.sidewaysFriction.stiffness);
    }

    /// <summary>
    /// Order is front-left, front-right, rear-left, rear-right; the Assert.All checks use all four.
    /// </summary>
    static WheelCollider[] Wheels(CarControl car) => new[] { car.Wheel_FL, car.Wheel_FR, car.Wheel_RL, car.Wheel_RR };

    [Fact]
    public void ThrottleDrivesEachWheelByGearRatioAndTheRightArrowSteersRightUntilMaxSpeed()
    {
        var car = StartLevel();
        Hold(KeyCode.UpArrow, KeyCode.RightArrow);
        PlayerLoop.Run(0.1f);
        // Expected motor torque per wheel is EngineTorque divided by the ratio of the current
        // gear, and both front wheels turn by the full SteerAngle.
        Assert.All(Wheels(car), w => Assert.Equal(car.EngineTorque / car.GearRatio[car.CurrentGear], w.motorTorque, 3));
        Assert.Equal(car.SteerAngle, car.Wheel_FL.steerAngle, 3);
        Assert.Equal(car.SteerAngle, car.Wheel_FR.steerAngle, 3);

        // Sets 50 units per second along the car's forward, which the test treats as past top
        // speed: after a second all motor torque is 0, the front steering narrows to between
        // HighSpeedSteerAngle and 14.5, and the engine pitch is 1.6.
        car.GetComponent<Rigidbody>().velocity = car.transform.forward * 50;
        PlayerLoop.Run(1);
        Assert.All(Wheels(car), w => Assert.Equal(0, w.motorTorque));
        Assert.InRange(car.Wheel_FL.steerAngle, car.HighSpeedSteerAngle, 14.5f);
        Assert.Equal(1.6f, car.GetComponent<AudioSource>().pitch);
    }

    [Fact]
    public void SpaceHoldsTheHandbrakeWithOneSoundAPressAndReleaseGivesEachWheelItsOwnGrip()
    {
        var car = StartLevel();
        var brakeSound = GameObject.Find("CarSound").GetComponent<AudioManager>().BrakeAudio;
        var (front, rear) = OwnGrip();
        Hold(KeyCode.Space);
        PlayerLoop.Run(0.1f);
        Assert.Equal(car.Brake, car.Wheel_RR.brakeTorque);
        // Handbrake split: rear wheels get the full Brake and front wheels half; rear sideways
        // stiffness becomes handbrakeStiffness and front twice that.
        Assert.Equal(car.Brake / 2, car.Wheel_FR.brakeTorque);
        Assert.Equal(car.handbrakeStiffness, car.Wheel_RL.sidewaysFriction.stiffness);
        Assert.Equal(car.handbrakeStiffness * 2, car.Wheel_FL.sidewaysFriction.stiffness);
        Assert.True(brakeSound.isPlaying);
        // Stopping the sound while Space stays held and running on shows the sound is not
        // restarted within one press.
        brakeSound.Stop();
        PlayerLoop.Run(0.1f);
        Assert.False(brakeSound.isPlaying);

        // Releasing Space clears all brake torque and puts back the prefab stiffness; a new press
        // then plays the brake sound again.
        Hold();
        PlayerLoop.Run(0.1f);
        Assert.All(Wheels(car), w => Assert.Equal(0, w.brakeTorque));
        Assert.Equal(front, car.Wheel_FR.sidewaysFriction.stiffness);
        Assert.Equal(rear, car.Wheel_RR.sidewaysFriction.stiffness);
        Hold(KeyCode.Space);
        PlayerLoop.Run(0.1f);
        Assert.True(brakeSound.isPlaying);
    }

    [Fact]
    public void WheelRpmShiftsTheGearUpAndDownAndTheGearboxShowsIt()
    {
        var car = StartLevel();
        var gearbox = GameObject.Find("BoiteVitesse").GetComponent<TextMesh>();
        Hold(KeyCode.UpArrow);
        // With throttle held and the front wheels at 1200 rpm the expected gear index is 4; the
        // gearbox text shows index plus one, so "5". At 400 rpm it drops to index 1, shown as "2".
        car.Wheel_FL.rpm = car.Wheel_FR.rpm = 1200;
        PlayerLoop.Run(0.1f);
        Assert.Equal(4, car.CurrentGear);
        Assert.Equal("5", gearbox.text);

        car.Wheel_FL.rpm = car.Wheel_FR.rpm = 400;
        PlayerLoop.Run(0.1f);
        Assert.Equal(1, car.CurrentGear);
        Assert.Equal("2", gearbox.text);
    }

    [Fact]
    public void WheelModelsSitOnTheGroundOrHangAtFullSuspension()
    {
        var car = StartLevel();
        // On the ground the rear-left wheel model's height equals the wheel radius.
        Assert.Equal(car.Wheel_RL.radius, car.RearLeftWheelT.position.y, 3);

        // Lifting the car 3 units leaves the wheels with no ground; after one step the model hangs
        // at the hub (the collider center in world space) minus the full suspensionDistance.
        car.transform.position += Vector3.up * 3;
        PlayerLoop.Run(0.02f);
        var hub = car.Wheel_FR.transform.TransformPoint(car.Wheel_FR.center);
        Assert.Equal(hub.y - car.Wheel_FR.suspensionDistance, car.FrontRightWheelT.position.y, 3);
    }

    [Fact]
    public void BrakeCallsSetTheBrakesAndNothingIsAppliedOnceTheCarIsStopped()
    {
        var car = StartLevel();
        var (front, rear) = OwnGrip();
        // EmergencyBrake uses the handbrake's split, Brake on the rear and half on the front;
        // UnBrake clears the torque and restores the prefab grip.
        car.EmergencyBrake();
        Assert.Equal(car.Brake, car.Wheel_RL.brakeTorque);
        Assert.Equal(car.Brake / 2, car.Wheel_FL.brakeTorque);
        car.UnBrake();
        Assert.All(Wheels(car), w => Assert.Equal(0, w.brakeTorque));
        Assert.Equal(front, car.Wheel_FL.sidewaysFriction.stiffness);
        Assert.Equal(rear, car.Wheel_RL.sidewaysFriction.stiffness);

        // Once stopped the car is no longer driveable, so the held throttle and steering are
        // ignored: no motor torque, steer angle 0, fixed brakes of 300 rear and 150 front, and an
        // idle pitch of 0.25.
        car.StopCar();
        Hold(KeyCode.UpArrow, KeyCode.RightArrow);
        PlayerLoop.Run(0.1f);
        Assert.False(CarControl.IsDriveable);
        Assert.Equal(300, car.Wheel_RR.brakeTorque);
        Assert.Equal(150, car.Wheel_FR.brakeTorque);
        Assert.All(Wheels(car), w => Assert.Equal(0, w.motorTorque));
        Assert.Equal(0, car.Wheel_FL.steerAngle);
        Assert.Equal(0.25f, car.GetComponent<AudioSource>().pitch);
    }
}
