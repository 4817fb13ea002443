// The host: it plays the engine's part for the game's scripts, which hold all the game logic.
// GameScene lays out the Game scene in code, as the engine would load it, and registers the
// prefabs the scripts load from Resources; art is left out, so every object is a blank
// placeholder. Main plays one level: it runs frames, reports input (keys held) and physics (speed,
// wheel rpm, trigger entries, contacts), and prints what the scripts do.
//   dotnet run --project example -- LEVEL easy|hard park|timeout|crash IMPACT
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class GameScene
{
    /// <summary>
    /// LoadLevel runs first because it empties the scene and clears the started marks; every object
    /// made after it joins the new scene, and Resources.Add takes the prefabs registered at the end
    /// back out of it.
    /// </summary>
    public static void Load()
    {
        Application.LoadLevel("Game");
        var manager = Make("LevelManager").AddComponent<LevelManager>();
        // Main indexes LevelTime with the level number itself, so level 2 is played for 50 seconds
        // in the timeout case.
        manager.LevelTime = new int[] { 0, 40, 50, 60 };
        manager.VoitureLevel = new int[] { 0, 1, 2, 3 };
        manager.IaLevel = new int[] { 0, 0, 1, 3 };
        manager.parkingScale = new Vector2[] { new Vector2(2.5f, 5), new Vector2(3, 6), new Vector2(3.5f, 7) };
        // The NPC objects are made inactive, so Find skips them and the player loop neither starts
        // nor updates them.
        manager.NPC = new GameObject[] { Make("NPC_1", null, false), Make("NPC_2", null, false), Make("NPC_3", null, false) };
        var result = Make("ResultScreen");
        // These names are the ones Main looks up with Find, which returns only objects active
        // through their whole hierarchy, so Main can tell which part of the result screen is
        // showing.
        var wellDone = Make("SC_WellDone", result);
        Make("PlayerTime", wellDone).AddComponent<TextMesh>();
        Make("TP Sprite", Make("StarsPlayer", wellDone)).AddComponent<TPSprite>();
        Make("Reason", Make("SC_GameOver", result)).AddComponent<TextMesh>();
        Make("Stars", result);
        var buttons = Make("Boutons", result);
        Make("BtRestart", buttons);
        Make("BtHome", buttons);
        Make("BtPlay", buttons);
        Make("TimeLeft").AddComponent<TextMesh>();
        Make("Controles");
        Make("PauseScreen");
        Make("Barre", Make("GaugeEnergy"));
        Make("StarSound").AddComponent<AudioSource>();
        // Popup is made inactive as the only child of _RatePop, which is the child RatePop shows
        // and hides through GetChild(0).
        Make("Popup", Make("_RatePop").AddComponent<RatePop>().gameObject, false);
        Make("Vcontroller").AddComponent<Vcontroller>();
        // BoiteVitesse writes the gear into the TextMesh of its own object, so both components go
        // on the same object.
        var gearbox = Make("BoiteVitesse");
        gearbox.AddComponent<TextMesh>();
        gearbox.AddComponent<BoiteVitesse>();
        Make("CarCamera").AddComponent<cameraController>();
        var carSound = Make("CarSound").AddComponent<AudioManager>();
        // Both sources sit on the CarSound object itself; only the two fields tell them apart.
        carSound.CrashAudio = carSound.gameObject.AddComponent<AudioSource>();
        carSound.BrakeAudio = carSound.gameObject.AddComponent<AudioSource>();
        Make("ArrowDirection").AddComponent<ArrowControl>();
        // Each level n gets a Level_n and a Car_n prefab, registered with Resources.Add so they
        // stay out of the running scene.
        for (int n = 1; n <= GameManager.NombreLevel; n++)
        {
            Resources.Add("Level_" + n, Level(n));
            Resources.Add("Car_" + n, Car(n));
        }
        // The zone is made in the scene and then registered; Main and Facing look for a copy of it
        // under Parking(Clone), the name Instantiate gives a copy.
        var parking = Make("Parking");
        parking.AddComponent<Collider>();
        parking.AddComponent<Parking>();
        Resources.Add("Parking", parking);
    }

    /// <summary>
    /// With a parent, the transform.parent setter keeps the new object's world position, the
    /// origin, so under a parent away from the origin the child gets a local offset; a null parent
    /// leaves it at the top of the scene.
    /// </summary>
    public static GameObject Make(string name, GameObject parent = null, bool active = true)
    {
        var made = new GameObject(name);
        made.transform.parent = parent?.transform;
        made.SetActive(active);
        return made;
    }

    // The ground, the start, three arches, a parking place for each car size, and a wall.
    static GameObject Level(int n)
    {
        var level = Make("Level_" + n);
        var ground = Make("Sol", level);
        ground.tag = "Sol";
        ground.AddComponent<Collider>();
        Make("Pstart", level).transform.position = new Vector3(0, 0, -20);
        var spots = Make("SpotParcours", level);
        for (int i = 1; i <= 3; i++)
        {
            var arche = Make("Arche" + i, spots);
            // Arche1 sits at z -5, Arche2 at z 10 and Arche3 at z 25; only Arche2 is pushed
            // sideways, to x 4n, so at level 3 it stands at (12, 0, 10).
            arche.transform.position = new Vector3(i == 2 ? 4 * n : 0, 0, 15 * i - 20);
            arche.AddComponent<Collider>();
            arche.AddComponent<Arche>();
        }
        var end = Make("EndPos", level);
        for (int size = 1; size <= 3; size++)
        {
            var place = Make("place" + size, end);
            // place1, place2 and place3 fall at x -4, 0 and 4 on the line z 40, all turned 90
            // degrees about y.
            place.transform.position = new Vector3(4 * size - 8, 0, 40);
            place.transform.rotation = Quaternion.Euler(0, 90, 0);
        }
        // The wall moves further out with each level: x 10 at level 1, x 30 at level 3.
        Make("Wall", level).AddComponent<Collider>().transform.position = new Vector3(10 * n, 0, 0);
        return level;
    }

    // The body, its centre of mass, and four wheel colliders with their models. The front wheels
    // grip less sideways than the rear ones.
    static GameObject Car(int n)
    {
        var car = Make("Car_" + n);
        car.AddComponent<Rigidbody>();
        car.AddComponent<AudioSource>();
        car.AddComponent<Collider>();
        var control = car.AddComponent<CarControl>();
        control.GearRatio = new float[] { 4, 3, 2, 1.5f, 1 };
        // For the level 3 car this gives (8, 3.5).
        control.CamDistance = new Vector2(5 + n, 2 + n * 0.5f);
        control.ParkingSize = n;
        control.COM = Make("COM", car).transform;
        control.COM.localPosition = new Vector3(0, -0.3f, 0.2f);
        // Each Wheel call also fills the matching wheel-model field of CarControl through its out
        // parameter.
        control.Wheel_FL = Wheel(car, "FL", -0.8f, 1.3f, out control.FrontLeftWheelT);
        control.Wheel_FR = Wheel(car, "FR", 0.8f, 1.3f, out control.FrontRightWheelT);
        control.Wheel_RL = Wheel(car, "RL", -0.8f, -1.3f, out control.RearLeftWheelT);
        control.Wheel_RR = Wheel(car, "RR", 0.8f, -1.3f, out control.RearRightWheelT);
        return car;
    }

    static WheelCollider Wheel(GameObject car, string name, float x, float z, out Transform model)
    {
        var wheel = Make("Wheel_" + name, car).AddComponent<WheelCollider>();
        // For a car resting at y 0, the wheel sits at y 0.5 and its ground ray reaches radius plus
        // suspension, 0.35 + 0.2 = 0.55, down to y -0.05, so GetGroundHit finds the ground;
        // lifting the car more than 0.05 loses it.
        wheel.transform.localPosition = new Vector3(x, 0.5f, z);
        wheel.radius = 0.35f;
        wheel.suspensionDistance = 0.2f;
        wheel.sidewaysFriction.stiffness = z > 0 ? 0.8f : 1;
        model = Make(name, car).transform;
        model.localPosition = wheel.transform.localPosition;
        return wheel;
    }
}

public static class Program
{
    public static int Main(string[] args)
    {
        // A crash needs the IMPACT speed as a fourth argument; exit code 2 marks wrong usage.
        if (args.Length < 3 || (args[2] == "crash" && args.Length < 4))
        {
            Console.WriteLine("usage: LEVEL (1 to " + GameManager.NombreLevel + ") easy|hard park|timeout|crash IMPACT");
            return 2;
        }
        // int.Parse throws on text that is not a number; the level must be 1 to NombreLevel, since
        // LevelTime is indexed with it and only Level_1 to Level_3 are registered.
        int level = int.Parse(args[0]);
        // Both statics are set before the first frame, in which every behaviour of the scene gets
        // its Start.
        GameManager.currentLevel = level;
        GameManager.isEasy = args[1] == "easy";
        GameScene.Load();
        // 0.1 seconds is five frames of 0.02; after them the scene must hold an object named Car,
        // or Find returns null and the next line throws.
        PlayerLoop.Run(0.1f);
        var car = GameObject.Find("Car");
        var control = car.GetComponent<CarControl>();
        var arrow = GameObject.Find("ArrowDirection").transform;
        var spots = GameObject.Find("SpotParcours").transform;
        Console.WriteLine($"Level {level} ({args[1]}): car {car.name} at {car.transform.position}, arrow points at {Facing(arrow, spots)}");

        // Throttle and a right turn held while the car picks up speed.
        Input.SetKey(KeyCode.UpArrow, true);
        Input.SetKey(KeyCode.RightArrow, true);
        // Speeds are in m/s and times 3.6 gives km/h, so 20 prints as 72 km/h; each speed is
        // reported before its half second, 25 frames, runs, so the scripts read it during those
        // frames.
        foreach (var speed in new float[] { 5, 10, 15, 20 })
        {
            Report(control, speed);
            PlayerLoop.Run(0.5f);
            Console.WriteLine($"  {speed * 3.6f:F0} km/h: torque {control.Wheel_FL.motorTorque:F0} on each wheel, steer {control.Wheel_FL.steerAngle:F1}, gear {GameObject.Find("BoiteVitesse").GetComponent<TextMesh>().text}, engine pitch {car.GetComponent<AudioSource>().pitch:F2}");
        }
        // Releasing the keys and reporting speed 0 leaves the car still before it is moved through
        // the arches.
        Input.SetKey(KeyCode.UpArrow, false);
        Input.SetKey(KeyCode.RightArrow, false);
        Report(control, 0);

        // The triggers receive the car's Collider, whose name is the car object's name, Car, the
        // name Arche and Parking check.
        var body = car.GetComponent<Collider>();
        // Passed arches are deactivated but stay children of SpotParcours, so childCount and
        // GetChild(i) keep working through the loop, while Facing skips them.
        for (int i = 0; i < spots.childCount; i++)
        {
            var arche = spots.GetChild(i);
            car.transform.position = arche.position;
            arche.gameObject.SendMessage("OnTriggerEnter", body);
            PlayerLoop.Run(0.2f);
            Console.WriteLine($"Through {arche.name}: arrow points at {Facing(arrow, spots)}");
        }

        // Only this case needs the zone to exist; Parking also ignores the car until StartParking
        // has armed it.
        if (args[2] == "park")
        {
            var zone = GameObject.Find("Parking(Clone)");
            car.transform.position = zone.transform.position;
            zone.SendMessage("OnTriggerEnter", body);
        }
        else if (args[2] == "crash")
        {
            // The impact speed is parsed with the invariant culture, so 12.5 reads the same on any
            // locale; it goes along z of the relative velocity, against the Wall collider.
            car.SendMessage("OnCollisionEnter", new Collision { collider = GameObject.Find("Wall").GetComponent<Collider>(), relativeVelocity = new Vector3(0, 0, float.Parse(args[3], CultureInfo.InvariantCulture)) });
            var gauge = GameObject.Find("Barre");
            Console.WriteLine("Crash into the wall at " + args[3] + " m/s; energy gauge " + (gauge == null ? "hidden" : gauge.transform.localScale.x.ToString("F2")));
        }
        else
        {
            // The timeout case runs the level's full time from LevelTime, 40 to 60 seconds, with
            // no win sent.
            PlayerLoop.Run(GameObject.Find("LevelManager").GetComponent<LevelManager>().LevelTime[level]);
        }
        // Four more seconds run before anything is read, so whatever the scripts schedule with
        // WaitForSeconds, invokes or tweens in that span has run.
        PlayerLoop.Run(4);

        // PlayerTime sits under SC_WellDone and Reason under SC_GameOver; Find returns only an
        // active one, so this picks the screen that is showing, and null means neither is.
        var shown = GameObject.Find("PlayerTime") ?? GameObject.Find("Reason");
        Console.WriteLine("Result: " + (shown == null ? "none yet, the level goes on" : shown.GetComponent<TextMesh>().text));
        var stars = GameObject.Find("StarsPlayer/TP Sprite");
        // The count printed is the animation frame plus one, so frame 2 shows as 3.
        if (stars != null)
            Console.WriteLine("Stars shown: " + (stars.GetComponent<TPSprite>().anim.frame + 1));
        Console.WriteLine("Buttons " + (GameObject.Find("Boutons") == null ? "hidden" : "shown") + (GameObject.Find("Popup") == null ? "" : "; rate popup shown"));
        Console.WriteLine("GameManager: stars " + string.Join(" ", GameManager.levelStars) + ", times " + string.Join(" ", GameManager.levelTimes));
        // Keys never saved print as an empty string and 0.
        Console.WriteLine("PlayerPrefs:" + string.Concat(Enumerable.Range(0, GameManager.levelStars.Length).Select(i => $" levelStars{i}={PlayerPrefs.GetString("levelStars" + i)} levelTimes{i}={PlayerPrefs.GetInt("levelTimes" + i)}")));
        if (args[2] == "park")
        {
            // NextLevel is sent only after a park, then two seconds run; the line shows the scene
            // recorded by LoadLevel next to GameManager.levelToLoad and currentLevel.
            GameObject.Find("LevelManager").SendMessage("NextLevel");
            PlayerLoop.Run(2);
            Console.WriteLine($"Next level pressed: {Application.loadedLevelName} scene loaded, then {GameManager.levelToLoad} (level {GameManager.currentLevel})");
        }
        return 0;
    }

    // What the physics would report at that speed: the body's velocity and each wheel's rpm.
    static void Report(CarControl control, float speed)
    {
        // The velocity points along the car's forward, and each wheel's rpm is speed over
        // circumference times 60: at 10 m/s and radius 0.35, 10 / 2.199 = 4.55 turns a second,
        // about 273 rpm.
        control.GetComponent<Rigidbody>().velocity = control.transform.forward * speed;
        foreach (var wheel in new[] { control.Wheel_FL, control.Wheel_FR, control.Wheel_RL, control.Wheel_RR })
            wheel.rpm = speed * 60 / (2 * (float)Math.PI * wheel.radius);
    }

    // The arch or parking zone that the arrow faces.
    static string Facing(Transform arrow, Transform spots)
    {
        // The parking zone is a candidate only once its copy exists; a null zone and the inactive,
        // passed arches are dropped.
        var zone = GameObject.Find("Parking(Clone)");
        // The unit direction to the target minus the arrow's forward is shortest for the target
        // closest in angle; First throws when no candidate is left.
        return Enumerable.Range(0, spots.childCount).Select(spots.GetChild).Append(zone?.transform)
            .Where(t => t != null && t.gameObject.activeSelf)
            .OrderBy(t => ((t.position - arrow.position).normalized - arrow.forward).magnitude).First().name;
    }
}
