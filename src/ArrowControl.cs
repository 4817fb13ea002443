/*
 * Drives a wheel-collider car from a Vcontroller's vx, vy and brake values on every physics step,
 * and moves the visible wheel meshes to match the colliders every frame. Start records the default
 * stiffness, speed and steer values that the release paths later restore, and it finds its helpers
 * by object name. The static IsDriveable flag gates all driving: StopCar clears it, and a
 * collision with anything not tagged "Sol" sends GameOver to LevelManager. The file also declares
 * a skid-mark section record, two enums, and ArrowControl, which turns toward a target once
 * StartLook has been called.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class CarControl : MonoBehaviour
{
    /// <summary>
    /// Static, so one flag is shared by every CarControl; FixedUpdate reads it, StopCar sets it
    /// false, and nothing here sets it back to true.
    /// </summary>
    [NonSerialized]
    public static bool IsDriveable = true;
    public WheelCollider Wheel_FL;
    public WheelCollider Wheel_FR;
    public WheelCollider Wheel_RL;
    public WheelCollider Wheel_RR;
    public Transform FrontLeftWheelT;
    public Transform FrontRightWheelT;
    public Transform RearLeftWheelT;
    public Transform RearRightWheelT;
    public Transform COM;
    /// <summary>
    /// Indexed by CurrentGear in FixedUpdate and ShiftGears, so it must be non-empty with
    /// CurrentGear inside its range; FixedUpdate also divides torque by the selected ratio.
    /// </summary>
    public float[] GearRatio;
    public int CurrentGear;
    public float EngineTorque;
    public float MaxEngineRPM;
    public float MinEngineRPM;
    public float SteerAngle;
    public float HighSpeedSteerAngle;
    public float HighSpeedSteerAngleAtSpeed;
    private float Speed;
    public float Brake;
    public float maxSpeed;
    private float defMaxSpeed;
    private float defSteerAngle;
    /// <summary>
    /// Rear-wheel sideways stiffness captured in Start; UnBrake and the brake-released path of
    /// FixedUpdate restore it after handbraking lowers it.
    /// </summary>
    private float defStiffness;
    /// <summary>
    /// Front-wheel counterpart of defStiffness, read from the front-left collider.
    /// </summary>
    private float defStiffness2;
    public AudioSource skidAudio;
    private float EngineRPM;
    private float motorInput;
    public GameObject SlipPrefab;
    private float RotationValueFL;
    private float RotationValueFR;
    private float RotationValueRL;
    private float RotationValueRR;
    public float handbrakeStiffness;
    public bool demoGUISettings;
    private GameObject BrakeLight;
    private GameObject BackLight;
    private AudioManager CarAudio;
    public Vector2 CamDistance;
    public int ParkingSize;
    private Vcontroller Vcontrol;
    /// <summary>
    /// Makes BrakeSound play once per handbrake hold rather than on every physics step.
    /// </summary>
    private bool isBraking;

    /// <summary>
    /// Inspector values saved with the object replace these defaults when Unity deserializes the
    /// component.
    /// </summary>
    public CarControl()
    {
        this.EngineTorque = 600f;
        this.MaxEngineRPM = 3000f;
        this.MinEngineRPM = 1000f;
        this.SteerAngle = 15;
        this.HighSpeedSteerAngle = 10;
        this.HighSpeedSteerAngleAtSpeed = 80;
        this.Brake = 100;
        this.maxSpeed = 150;
        this.handbrakeStiffness = 0.1f;
        this.ParkingSize = 1;
    }

    public virtual void Start()
    {
        // Each axis of the COM marker's local position is multiplied by the car's local scale, so
        // a marker at (0, -0.5, 0) on a car scaled by 2 gives a centre of mass of (0, -1, 0).
        this.GetComponent<Rigidbody>().centerOfMass = new Vector3(this.COM.localPosition.x * this.transform.localScale.x, this.COM.localPosition.y * this.transform.localScale.y, this.COM.localPosition.z * this.transform.localScale.z);
        // These defaults must be read before any braking changes stiffness, or the release paths
        // would restore the lowered values.
        this.defStiffness = this.Wheel_RL.sidewaysFriction.stiffness;
        this.defStiffness2 = this.Wheel_FL.sidewaysFriction.stiffness;
        this.defMaxSpeed = this.maxSpeed;
        this.defSteerAngle = this.SteerAngle;
        // Helpers are looked up by object name; if an object is missing, Find returns null and the
        // GetComponent call throws.
        this.Vcontrol = (Vcontroller)GameObject.Find("Vcontroller").GetComponent(typeof(Vcontroller));
        this.CarAudio = (AudioManager)GameObject.Find("CarSound").GetComponent(typeof(AudioManager));
        cameraController _cameraController = (cameraController)GameObject.Find("CarCamera").GetComponent(typeof(cameraController));
        _cameraController.SetPos(this.CamDistance);
    }

    public virtual void Update()
    {
        this.WheelAlign();
        this.ShiftGears();
    }

    public virtual void OnCollisionEnter(Collision collision)
    {
        // Contact with "Sol"-tagged colliders is ignored; any other contact plays the crash sound
        // and reports the impact speed.
        if (collision.collider.tag == "Sol") return;
        this.CarAudio.Crash();
        float Force = collision.relativeVelocity.magnitude;
        // The relative speed of the two bodies is passed as the GameOver argument through
        // SendMessage.
        GameObject.Find("LevelManager").SendMessage("GameOver", Force);
    }

    public virtual void FixedUpdate()
    {
        if (CarControl.IsDriveable)
        {
            // Converts metres per second to km/h, so 25 m/s gives 90.
            this.Speed = this.GetComponent<Rigidbody>().velocity.magnitude * 3.6f;
            // Drag rises linearly with speed: 0 when stationary and 1 at 50 m/s.
            this.GetComponent<Rigidbody>().drag = this.GetComponent<Rigidbody>().velocity.magnitude / 50;
            // Sums the two front wheel rpms and scales by the current ratio, so 500 rpm on each
            // wheel in a gear of ratio 2 gives 2000.
            this.EngineRPM = (this.Wheel_FL.rpm + this.Wheel_FR.rpm) * this.GearRatio[this.CurrentGear];
            this.motorInput = this.Vcontrol.vy;
            // Pitch follows speed and is capped at 1.6, which is reached at 128 km/h.
            this.GetComponent<AudioSource>().pitch = this.Speed / 80;
            if (!(this.GetComponent<AudioSource>().pitch <= 1.6f))
            {
                this.GetComponent<AudioSource>().pitch = 1.6f;
            }
            // Steering is mirrored: a vx of 0.5 with SteerAngle 15 gives a steer angle of -7.5
            // degrees.
            this.Wheel_FL.steerAngle = -this.Vcontrol.vx * this.SteerAngle;
            this.Wheel_FR.steerAngle = -this.Vcontrol.vx * this.SteerAngle;
            // Above maxSpeed all four wheels lose drive; below it each wheel gets EngineTorque
            // divided by the gear ratio times the input, so 600 / 2 × 1 gives 300.
            if (!(this.Speed <= this.maxSpeed))
            {
                this.Wheel_FL.motorTorque = 0;
                this.Wheel_FR.motorTorque = 0;
                this.Wheel_RL.motorTorque = 0;
                this.Wheel_RR.motorTorque = 0;
            }
            else
            {
                this.Wheel_FL.motorTorque = this.EngineTorque / this.GearRatio[this.CurrentGear] * this.motorInput;
                this.Wheel_FR.motorTorque = this.EngineTorque / this.GearRatio[this.CurrentGear] * this.motorInput;
                this.Wheel_RL.motorTorque = this.EngineTorque / this.GearRatio[this.CurrentGear] * this.motorInput;
                this.Wheel_RR.motorTorque = this.EngineTorque / this.GearRatio[this.CurrentGear] * this.motorInput;
            }
            // Above HighSpeedSteerAngleAtSpeed the steer limit eases toward the high-speed value,
            // and otherwise back toward the starting value, moving a fraction of the gap equal to
            // the step time on each call.
            if (!(this.Speed <= this.HighSpeedSteerAngleAtSpeed))
            {
                this.SteerAngle = Mathf.Lerp(this.SteerAngle, this.HighSpeedSteerAngle, Time.deltaTime);
            }
            else
            {
                this.SteerAngle = Mathf.Lerp(this.SteerAngle, this.defSteerAngle, Time.deltaTime);
            }
            // Negative input brakes the rear wheels only while the velocity magnitude, which here
            // is in metres per second rather than the km/h held in Speed, exceeds 50; at any other
            // time the rear brake torque is cleared.
            if (!(this.motorInput >= 0) && !(this.GetComponent<Rigidbody>().velocity.magnitude <= 50))
            {
                this.Wheel_RL.brakeTorque = this.Brake * Mathf.Abs(this.motorInput);
                this.Wheel_RR.brakeTorque = this.Brake * Mathf.Abs(this.motorInput);
            }
            else
            {
                this.Wheel_RL.brakeTorque = 0;
                this.Wheel_RR.brakeTorque = 0;
            }
            // The handbrake runs after the block above, so it overrides that block's rear torque;
            // the front wheels get half the torque and twice the lowered stiffness, which lets the
            // rear slide more.
            if (this.Vcontrol.brake == 1)
            {
                this.Wheel_RL.brakeTorque = this.Brake;
                this.Wheel_RR.brakeTorque = this.Brake;
                this.Wheel_FL.brakeTorque = this.Brake / 2;
                this.Wheel_FR.brakeTorque = this.Brake / 2;
                WheelFrictionCurve friction = this.Wheel_RL.sidewaysFriction;
                friction.stiffness = this.handbrakeStiffness;
                this.Wheel_RL.sidewaysFriction = friction;
                friction = this.Wheel_RR.sidewaysFriction;
                friction.stiffness = this.handbrakeStiffness;
                this.Wheel_RR.sidewaysFriction = friction;
                friction = this.Wheel_FL.sidewaysFriction;
                friction.stiffness = this.handbrakeStiffness * 2;
                this.Wheel_FL.sidewaysFriction = friction;
                friction = this.Wheel_FR.sidewaysFriction;
                friction.stiffness = this.handbrakeStiffness * 2;
                this.Wheel_FR.sidewaysFriction = friction;
                if (!this.isBraking)
                {
                    this.isBraking = true;
                    this.CarAudio.BrakeSound();
                }
            }
            // Release clears all brake torque and restores the stiffness captured in Start;
            // StopBrake is called on every step while the handbrake is off. A brake value other
            // than 0 or 1 runs neither block.
            if (this.Vcontrol.brake == 0)
            {
                this.Wheel_RL.brakeTorque = 0;
                this.Wheel_RR.brakeTorque = 0;
                this.Wheel_FL.brakeTorque = 0;
                this.Wheel_FR.brakeTorque = 0;
                WheelFrictionCurve friction = this.Wheel_RL.sidewaysFriction;
                friction.stiffness = this.defStiffness;
                this.Wheel_RL.sidewaysFriction = friction;
                friction = this.Wheel_RR.sidewaysFriction;
                friction.stiffness = this.defStiffness;
                this.Wheel_RR.sidewaysFriction = friction;
                friction = this.Wheel_FL.sidewaysFriction;
                friction.stiffness = this.defStiffness2;
                this.Wheel_FL.sidewaysFriction = friction;
                friction = this.Wheel_FR.sidewaysFriction;
                friction.stiffness = this.defStiffness2;
                this.Wheel_FR.sidewaysFriction = friction;
                this.isBraking = false;
                this.CarAudio.StopBrake();
            }
        }
        else
        {
            // While driving is disabled, only the pitch is set, so the torques last applied, such
            // as StopCar's, stay on the wheels.
            this.GetComponent<AudioSource>().pitch = 0.25f;
        }
    }

    /// <summary>
    /// Runs from Update, so it uses the EngineRPM computed in the latest FixedUpdate. At or above
    /// the maximum it picks the lowest index whose front-left rpm times ratio falls below half the
    /// maximum; at or below the minimum it picks the highest index whose product exceeds the
    /// minimum. If no index qualifies, the gear stays unchanged.
    /// </summary>
    public virtual void ShiftGears()
    {
        int appropriateGear;
        if (this.EngineRPM >= this.MaxEngineRPM)
        {
            appropriateGear = this.CurrentGear;
            for (int i = 0; i < this.GearRatio.Length; i++)
            {
                // With a maximum of 3000, a front-left speed of 400 rpm and ratios 5, 3, 2, the
                // products are 2000 and then 1200; 1200 is below 1500, so index 1 is chosen.
                if (this.Wheel_FL.rpm * this.GearRatio[i] < this.MaxEngineRPM / 2)
                {
                    appropriateGear = i;
                    break;
                }
            }
            this.CurrentGear = appropriateGear;
        }
        if (this.EngineRPM <= this.MinEngineRPM)
        {
            appropriateGear = this.CurrentGear;
            for (int i = this.GearRatio.Length - 1; i >= 0; i--)
            {
                if (this.Wheel_FL.rpm * this.GearRatio[i] > this.MinEngineRPM)
                {
                    appropriateGear = i;
                    break;
                }
            }
            this.CurrentGear = appropriateGear;
        }
    }

    /// <summary>
    /// Disables driving and applies fixed torques of 300 at the rear and 150 at the front,
    /// independent of Brake, with the same reduced stiffness the handbrake uses.
    /// </summary>
    public virtual void StopCar()
    {
        CarControl.IsDriveable = false;
        this.Wheel_RL.brakeTorque = 300;
        this.Wheel_RR.brakeTorque = 300;
        this.Wheel_FL.brakeTorque = 150;
        this.Wheel_FR.brakeTorque = 150;
        WheelFrictionCurve friction = this.Wheel_RL.sidewaysFriction;
        friction.stiffness = this.handbrakeStiffness;
        this.Wheel_RL.sidewaysFriction = friction;
        friction = this.Wheel_RR.sidewaysFriction;
        friction.stiffness = this.handbrakeStiffness;
        this.Wheel_RR.sidewaysFriction = friction;
        friction = this.Wheel_FL.sidewaysFriction;
        friction.stiffness = this.handbrakeStiffness * 2;
        this.Wheel_FL.sidewaysFriction = friction;
        friction = this.Wheel_FR.sidewaysFriction;
        friction.stiffness = this.handbrakeStiffness * 2;
        this.Wheel_FR.sidewaysFriction = friction;
    }

    /// <summary>
    /// Matches the handbrake branch of FixedUpdate but plays no sound and leaves isBraking
    /// untouched.
    /// </summary>
    public virtual void EmergencyBrake()
    {
        this.Wheel_RL.brakeTorque = this.Brake;
        this.Wheel_RR.brakeTorque = this.Brake;
        this.Wheel_FL.brakeTorque = this.Brake / 2;
        this.Wheel_FR.brakeTorque = this.Brake / 2;
        WheelFrictionCurve friction = this.Wheel_RL.sidewaysFriction;
        friction.stiffness = this.handbrakeStiffness;
        this.Wheel_RL.sidewaysFriction = friction;
        friction = this.Wheel_RR.sidewaysFriction;
        friction.stiffness = this.handbrakeStiffness;
        this.Wheel_RR.sidewaysFriction = friction;
        friction = this.Wheel_FL.sidewaysFriction;
        friction.stiffness = this.handbrakeStiffness * 2;
        this.Wheel_FL.sidewaysFriction = friction;
        friction = this.Wheel_FR.sidewaysFriction;
        friction.stiffness = this.handbrakeStiffness * 2;
        this.Wheel_FR.sidewaysFriction = friction;
    }

    /// <summary>
    /// Matches the release branch of FixedUpdate without the audio call or the isBraking reset; it
    /// relies on the defaults captured in Start.
    /// </summary>
    public virtual void UnBrake()
    {
        this.Wheel_RL.brakeTorque = 0;
        this.Wheel_RR.brakeTorque = 0;
        this.Wheel_FL.brakeTorque = 0;
        this.Wheel_FR.brakeTorque = 0;
        WheelFrictionCurve friction = this.Wheel_RL.sidewaysFriction;
        friction.stiffness = this.defStiffness;
        this.Wheel_RL.sidewaysFriction = friction;
        friction = this.Wheel_RR.sidewaysFriction;
        friction.stiffness = this.defStiffness;
        this.Wheel_RR.sidewaysFriction = friction;
        friction = this.Wheel_FL.sidewaysFriction;
        friction.stiffness = this.defStiffness2;
        this.Wheel_FL.sidewaysFriction = friction;
        friction = this.Wheel_FR.sidewaysFriction;
        friction.stiffness = this.defStiffness2;
        this.Wheel_FR.sidewaysFriction = friction;
    }

    /// <summary>
    /// For each wheel, a ray is cast down from the collider centre over suspension travel plus
    /// radius. On a hit, the mesh is placed one radius above the hit point; on a miss, it hangs at
    /// full suspension extension.
    /// </summary>
    public virtual void WheelAlign()
    {
        RaycastHit Hit = default(RaycastHit);
        WheelHit CorrespondingGroundHit = default(WheelHit);
        var wheelCenter = this.Wheel_FL.transform.TransformPoint(this.Wheel_FL.center);
        if (Physics.Raycast(wheelCenter, -this.Wheel_FL.transform.up, out Hit, (this.Wheel_FL.suspensionDistance + this.Wheel_FL.radius)))
        {
            this.FrontLeftWheelT.transform.position = Hit.point + (this.Wheel_FL.transform.up * this.Wheel_FL.radius);
        }
        else
        {
            this.FrontLeftWheelT.transform.position = wheelCenter - (this.Wheel_FL.transform.up * this.Wheel_FL.suspensionDistance);
        }
        // The mesh rotation is the collider's rotation followed by the accumulated spin about X
        // and the steer angle about Y.
        this.FrontLeftWheelT.transform.rotation = this.Wheel_FL.transform.rotation * Quaternion.Euler(this.RotationValueFL, this.Wheel_FL.steerAngle, 0);
        // Multiplying rpm by 6 converts it to degrees per second (360 / 60), so 100 rpm adds 600
        // degrees for each second of frame time.
        this.RotationValueFL += ((this.Wheel_FL.rpm * 6) * Time.deltaTime);
        this.Wheel_FL.GetGroundHit(out CorrespondingGroundHit);
        wheelCenter = this.Wheel_FR.transform.TransformPoint(this.Wheel_FR.center);
        if (Physics.Raycast(wheelCenter, -this.Wheel_FR.transform.up, out Hit, (this.Wheel_FR.suspensionDistance + this.Wheel_FR.radius)))
        {
            this.FrontRightWheelT.transform.position = Hit.point + (this.Wheel_FR.transform.up * this.Wheel_FR.radius);
        }
        else
        {
            this.FrontRightWheelT.transform.position = wheelCenter - (this.Wheel_FR.transform.up * this.Wheel_FR.suspensionDistance);
        }
        this.FrontRightWheelT.transform.rotation = this.Wheel_FR.transform.rotation * Quaternion.Euler(this.RotationValueFR, this.Wheel_FR.steerAngle, 0);
        this.RotationValueFR += ((this.Wheel_FR.rpm * 6) * Time.deltaTime);
        this.Wheel_FR.GetGroundHit(out CorrespondingGroundHit);
        wheelCenter = this.Wheel_RL.transform.TransformPoint(this.Wheel_RL.center);
        if (Physics.Raycast(wheelCenter, -this.Wheel_RL.transform.up, out Hit, (this.Wheel_RL.suspensionDistance + this.Wheel_RL.radius)))
        {
            this.RearLeftWheelT.transform.position = Hit.point + (this.Wheel_RL.transform.up * this.Wheel_RL.radius);
        }
        else
        {
            this.RearLeftWheelT.transform.position = wheelCenter - (this.Wheel_RL.transform.up * this.Wheel_RL.suspensionDistance);
        }
        this.RearLeftWheelT.transform.rotation = this.Wheel_RL.transform.rotation * Quaternion.Euler(this.RotationValueRL, 0, 0);
        this.RotationValueRL += ((this.Wheel_RL.rpm * 6) * Time.deltaTime);
        this.Wheel_RL.GetGroundHit(out CorrespondingGroundHit);
        wheelCenter = this.Wheel_RR.transform.TransformPoint(this.Wheel_RR.center);
        if (Physics.Raycast(wheelCenter, -this.Wheel_RR.transform.up, out Hit, (this.Wheel_RR.suspensionDistance + this.Wheel_RR.radius)))
        {
            this.RearRightWheelT.transform.position = Hit.point + (this.Wheel_RR.transform.up * this.Wheel_RR.radius);
        }
        else
        {
            this.RearRightWheelT.transform.position = wheelCenter - (this.Wheel_RR.transform.up * this.Wheel_RR.suspensionDistance);
        }
        this.RearRightWheelT.transform.rotation = this.Wheel_RR.transform.rotation * Quaternion.Euler(this.RotationValueRR, this.Wheel_RR.steerAngle, 0);
        this.RotationValueRR += ((this.Wheel_RR.rpm * 6) * Time.deltaTime);
        this.Wheel_RR.GetGroundHit(out CorrespondingGroundHit);
    }
}

[Serializable]
public class markSection
{
    /// <summary>
    /// The vectors are zeroed in the constructor, while intensity and lastIndex keep the default
    /// value of zero.
    /// </summary>
    public Vector3 pos;
    public Vector3 normal;
    public Vector4 tangent;
    public Vector3 posl;
    public Vector3 posr;
    public float intensity;
    public int lastIndex;

    public markSection()
    {
        pos = Vector3.zero;
        normal = Vector3.zero;
        tangent = Vector4.zero;
        posl = Vector3.zero;
        posr = Vector3.zero;
    }
}
[Serializable]
public enum AlignmentScreenpoint
{
    TopLeft,
    TopMiddle,
    TopRight,
    LeftMiddle,
    RightMiddle,
    BottomLeft,
    BottomMiddle,
    BottomRight,
}
[Serializable]
public enum MyEnum
{
    Wheel,
    Touch,
    Gyro,
    KeyBoard,
}

/// <summary>
/// The arrow that points the way: at the next arch, then at the parking zone.
/// </summary>
[Serializable]
public class ArrowControl : MonoBehaviour
{
    private Transform target;
    private bool isLooking;

    /// <summary>
    /// Takes effect on the next Update; the arrow turns only after StartLook has been called.
    /// </summary>
    public virtual void changeTarget(Transform newTarget)
    {
        this.target = newTarget;
    }

    public virtual void StartLook()
    {
        this.isLooking = true;
    }

    /// <summary>
    /// Once StartLook sets isLooking, nothing here clears it, so the arrow keeps facing whatever
    /// target is current on every frame.
    /// </summary>
    public virtual void Update()
    {
        if (this.isLooking)
        {
            this.transform.LookAt(this.target);
        }
    }
}
