/*
 * Plays whole levels through the scene's named objects and the LevelManager. StartLevel from
 * DrivingTests loads a level, Enter and Hit send the trigger and collision messages that the
 * physics would send, and SendMessage on the manager acts for the on-screen buttons. Results are
 * read from TextMesh texts, GameManager statics, PlayerPrefs and the records kept by AdNetwork,
 * Analytics and Application. Tests that switch the platform to Android or change GameUrl put the
 * old value back in finally, and tests that depend on GameManager's star or time records set those
 * arrays first.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static DrivingTests;

public class LevelTests
{
    static GameObject Manager() => GameObject.Find("LevelManager");

    static string Text(string name) => GameObject.Find(name).GetComponent<TextMesh>().text;

    // A part of a registered prefab, by the names on its path.
    static Transform Part(string prefab, params string[] path)
    {
        // Starts at the prefab root and takes, at each step, the first child with that name; for
        // example ("Level_2", "EndPos", "place2") goes root, EndPos, place2. First throws if a
        // name is missing.
        var part = ((GameObject)Resources.Load(prefab, typeof(GameObject))).transform;
        foreach (var name in path)
            part = Enumerable.Range(0, part.childCount).Select(part.GetChild).First(c => c.name == name);
        return part;
    }

    static void AssertFaces(Transform arrow, Transform target) =>
        Assert.True(((target.position - arrow.position).normalized - arrow.forward).magnitude < 1e-3f);

    // The physics reports the car entering a trigger, or a contact at that speed.
    static void Enter(GameObject trigger, CarControl car) => trigger.SendMessage("OnTriggerEnter", car.GetComponent<Collider>());

    /// <summary>
    /// The velocity lies along z only, so its length equals speed; the collider comes from the
    /// object with the given name, such as "Wall" or "Sol".
    /// </summary>
    static void Hit(CarControl car, string what, float speed) =>
        car.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = GameObject.Find(what).GetComponent<Collider>(), relativeVelocity = new Vector3(0, 0, speed) });

    // Starts level 1, lets the seconds pass, then drives through every arch into the parking zone.
    static void Play(bool easy, float seconds, float impact = 0)
    {
        var car = StartLevel(1, easy);
        // The optional impact on Wall lands before the clock runs, so a win can be played with
        // reduced energy; the default 0 skips it.
        if (impact > 0)
            Hit(car, "Wall", impact);
        PlayerLoop.Run(seconds);
        var spots = GameObject.Find("SpotParcours").transform;
        // Arches are entered in child order because each one passed shows the next; the parking
        // clone only exists after the last arch, and the 4 seconds afterwards let the win be
        // recorded before the caller reads it.
        for (int i = 0; i < spots.childCount; i++)
            Enter(spots.GetChild(i).gameObject, car);
        Enter(GameObject.Find("Parking(Clone)"), car);
        PlayerLoop.Run(4);
    }

    [Fact]
    public void ALevelStartsWithTheCarAtPstartTheFirstArchAheadAndTheClockRunning()
    {
        // Runs as Android; finally restores LinuxPlayer so later tests see the usual platform.
        Application.platform = RuntimePlatform.Android;
        try
        {
            var car = StartLevel(3, easy: false);
            // Level 3 in hard mode: the car starts at Pstart's z, only the first of three arches
            // is active, only this level's NPC exists, there is no energy gauge, and the camera
            // sits CamDistance.x behind the car and CamDistance.y high.
            Assert.Equal(Part("Level_3", "Pstart").position.z, car.transform.position.z);
            Assert.Null(GameObject.Find("Parking(Clone)"));
            var spots = GameObject.Find("SpotParcours").transform;
            Assert.Equal(new[] { true, false, false }, Enumerable.Range(0, 3).Select(i => spots.GetChild(i).gameObject.activeSelf));
            AssertFaces(GameObject.Find("ArrowDirection").transform, spots.GetChild(0));
            Assert.NotNull(GameObject.Find("NPC_3"));
            Assert.Null(GameObject.Find("NPC_1"));
            Assert.Null(GameObject.Find("GaugeEnergy"));
            Assert.Equal("cache interstitial", AdNetwork.Requests.Last());
            Assert.Equal("Level/3", Analytics.Pages.Last());
            var camera = GameObject.Find("CarCamera").transform.position;
            Assert.Equal(car.transform.position.z - car.CamDistance.x, camera.z, 3);
            Assert.Equal(car.CamDistance.y, camera.y, 3);
            PlayerLoop.Run(1);
            // One second after the start the level 3 clock reads 00:59.
            Assert.Equal("00:59", Text("TimeLeft"));
        }
        finally
        {
            Application.platform = RuntimePlatform.LinuxPlayer;
        }
    }

    [Fact]
    public void EachArchPassedShowsTheNextThenTheParkingZonePlacedAndScaledForTheCar()
    {
        var car = StartLevel(2);
        var spots = GameObject.Find("SpotParcours").transform;
        var arrow = GameObject.Find("ArrowDirection").transform;
        for (int i = 0; i < 2; i++)
        {
            Enter(spots.GetChild(i).gameObject, car);
            // After each arch is entered, a step passes, that arch hides, the next shows and the
            // arrow turns to it; no parking zone exists before the last arch.
            PlayerLoop.Run(0.02f);
            Assert.False(spots.GetChild(i).gameObject.activeSelf);
            Assert.True(spots.GetChild(i + 1).gameObject.activeSelf);
            AssertFaces(arrow, spots.GetChild(i + 1));
            Assert.Null(GameObject.Find("Parking(Clone)"));
        }
        Enter(spots.GetChild(2).gameObject, car);
        PlayerLoop.Run(0.02f);
        var zone = GameObject.Find("Parking(Clone)").transform;
        // The zone takes EndPos/place2's x and a scale of 6 by 3 in x and z.
        Assert.Equal(Part("Level_2", "EndPos", "place2").position.x, zone.position.x);
        Assert.Equal((6f, 3f), (zone.localScale.x, zone.localScale.z));
        AssertFaces(arrow, zone);
    }

    [Fact]
    public void ACrashLowersTheGaugeInEasyModeAndEndsUnderTwoEnergyButEndsAtOnceInHardMode()
    {
        var car = StartLevel(1, easy: true);
        var crashSound = GameObject.Find("CarSound").GetComponent<AudioManager>().CrashAudio;
        var gauge = GameObject.Find("Barre").transform;
        // A hit on "Sol" at 30 leaves the gauge full and silent; a wall hit at 10 lowers it to 0.6
        // and plays the crash, and a further one at 15 empties it, ending the level as "Crashed !"
        // with the car no longer driveable.
        Hit(car, "Sol", 30);
        Assert.Equal(1, gauge.localScale.x);
        Assert.False(crashSound.isPlaying);
        Hit(car, "Wall", 10);
        PlayerLoop.Run(0.1f);
        Assert.Equal(0.6f, gauge.localScale.x, 3);
        Assert.True(crashSound.isPlaying);
        Assert.Null(GameObject.Find("ResultScreen"));
        Hit(car, "Wall", 15);
        PlayerLoop.Run(0.1f);
        Assert.Equal(0, gauge.localScale.x);
        Assert.Equal("Crashed !", Text("Reason"));
        Assert.False(CarControl.IsDriveable);

        // In hard mode even a wall hit at 1 ends the level.
        car = StartLevel(1, easy: false);
        Hit(car, "Wall", 1);
        PlayerLoop.Run(0.1f);
        Assert.Equal("Crashed !", Text("Reason"));
    }

    [Fact]
    public void TimeIsUpOneTickAfterTheClockShowsZero()
    {
        StartLevel(1);
        // Level 1's clock reads 00:00 after 40.5 s with no result yet; one more second gives
        // "Time's up !".
        PlayerLoop.Run(40.5f);
        Assert.Equal("00:00", Text("TimeLeft"));
        Assert.Null(GameObject.Find("ResultScreen"));
        PlayerLoop.Run(1);
        Assert.Equal("Time's up !", Text("Reason"));
    }

    [Theory]
    [InlineData(true, 1, 0, "4")]
    [InlineData(true, 1, 5, "1")]
    [InlineData(false, 34.5f, 0, "2")]
    public void AWinGivesStarsByTheTimeLeftAndTheMode(bool easy, float seconds, float impact, string stars)
    {
        // The record starts at "1" so each row's stars are its own: easy in 1 s gives "4", easy
        // after a wall hit at 5 gives "1", hard after 34.5 s gives "2". The star sprite's frame is
        // stars minus one.
        GameManager.levelStars = new[] { "1", "0", "0", "0" };
        Play(easy, seconds, impact);
        Assert.Equal(stars, GameManager.levelStars[0]);
        Assert.Equal(int.Parse(stars) - 1, GameObject.Find("StarsPlayer/TP Sprite").GetComponent<TPSprite>().anim.frame);
        Assert.NotNull(GameObject.Find("Boutons"));
    }

    [Fact]
    public void AWinOnlyRaisesTheStarRecordKeepsTheBestTimeAndUnlocksAndSavesTheNextLevel()
    {
        GameManager.levelStars = new[] { "1", "0", "0", "0" };
        // The first easy win in 3 s records "4" stars and 3 s, unlocks level 2 by setting its
        // stars to "1", and saves all three in PlayerPrefs by index. A slower hard win changes
        // neither record, and after the time is raised to 50 a 3 s win writes the lower time back.
        GameManager.levelTimes = new int[4];
        Play(easy: true, seconds: 3);
        Assert.Equal(("4", 3, "1"), (GameManager.levelStars[0], GameManager.levelTimes[0], GameManager.levelStars[1]));
        Assert.Equal(("4", 3, "1"), (PlayerPrefs.GetString("levelStars0"), PlayerPrefs.GetInt("levelTimes0"), PlayerPrefs.GetString("levelStars1")));
        Play(easy: false, seconds: 34.5f);
        Assert.Equal(("4", 3), (GameManager.levelStars[0], GameManager.levelTimes[0]));
        GameManager.levelTimes[0] = 50;
        Play(easy: true, seconds: 3);
        Assert.Equal(3, GameManager.levelTimes[0]);
    }

    [Fact]
    public void PauseStopsTheClockAndResumeRestartsIt()
    {
        StartLevel(1);
        PlayerLoop.Run(1.5f);
        // Level 1 after 1.5 s shows 00:39; the 3 paused seconds do not count, and one second after
        // resuming it shows 00:38.
        Manager().SendMessage("PauseGame");
        PlayerLoop.Run(3);
        Assert.Equal("00:39", Text("TimeLeft"));
        Assert.NotNull(GameObject.Find("PauseScreen"));
        Manager().SendMessage("UnPauseGame");
        PlayerLoop.Run(1);
        Assert.Equal("00:38", Text("TimeLeft"));
        Assert.Null(GameObject.Find("PauseScreen"));
    }

    [Fact]
    public void NextLevelLoadsTheGameOrHomePastTheLastLevelAndHomeGoesHome()
    {
        Application.platform = RuntimePlatform.Android;
        try
        {
            StartLevel(1);
            // From level 1, NextLevel goes through the "Loading" scene with "Game" to load, raises
            // currentLevel to 2 and shows an interstitial. From the last level, NombreLevel, the
            // next load is "Home".
            Manager().SendMessage("NextLevel");
            PlayerLoop.Run(2);
            Assert.Equal(("Loading", "Game", 2), (Application.loadedLevelName, GameManager.levelToLoad, GameManager.currentLevel));
            Assert.Equal("show interstitial ok", AdNetwork.Requests.Last());
            StartLevel(GameManager.NombreLevel);
            Manager().SendMessage("NextLevel");
            PlayerLoop.Run(2);
            Assert.Equal(("Loading", "Home"), (Application.loadedLevelName, GameManager.levelToLoad));

            // The car is stopped first so the test shows that going home makes it driveable again.
            StartLevel(1).StopCar();
            Manager().SendMessage("GoHome");
            PlayerLoop.Run(2);
            Assert.Equal("Home", Application.loadedLevelName);
            Assert.True(CarControl.IsDriveable);
        }
        finally
        {
            Application.platform = RuntimePlatform.LinuxPlayer;
        }
    }

    [Fact]
    public void TheRatePromptComesOnEveryThirdLevelAndRateOpensTheStorePage()
    {
        // GameUrl is static and changed below, so it is saved here and restored in finally.
        var storePage = GameManager.GameUrl;
        try
        {
            StartLevel(2);
            // No rating popup on level 2; RateFromGame opens whatever GameUrl holds at the call.
            Assert.Null(GameObject.Find("Popup"));
            GameManager.GameUrl = storePage + "&from=game";
            Manager().SendMessage("RateFromGame");
            Assert.Equal(GameManager.GameUrl, Application.openedURL);
            GameManager.GameUrl = storePage;
            StartLevel(3);
            // Level 3 shows the popup; Rate on "_RatePop" opens the store page and removes the
            // popup.
            Assert.NotNull(GameObject.Find("Popup"));
            GameObject.Find("_RatePop").SendMessage("Rate");
            Assert.Equal(storePage, Application.openedURL);
            Assert.Null(GameObject.Find("Popup"));
        }
        finally
        {
            GameManager.GameUrl = storePage;
        }
    }
}
