/*
 * Runs one parking level. Start loads the level prefab and a car chosen for the current level
 * index, puts the car on the start marker, wakes the controller, gearbox and camera by message,
 * and builds a chain of checkpoints with a guiding arrow. Clock ticks once a second, counting the
 * remaining time down and the elapsed time up. Spotted moves through the checkpoints and then
 * reveals the parking zone. Win scores the run in stars and saves records through GameManager,
 * while GameOver and FinishGame end the run on a crash or a timeout.
 */
using UnityEngine;
using System;
using System.Collections;
using Holoville.HOTween;

[System.Serializable]
public class LevelManager : MonoBehaviour
{
	/// <summary>
	/// Index into LevelTime, VoitureLevel and IaLevel. GameManager.levelStars and levelTimes are
	/// read at cLevel - 1, and levelStars is also written at cLevel.
	/// </summary>
	public int cLevel = 1;
	/// <summary>
	/// Time limit in seconds, used only when DebugMode is set.
	/// </summary>
	public int cTime = 40;
	public GameObject Car;
	private CarControl CarScript;
	public int[] LevelTime;
	public int[] VoitureLevel;
	/// <summary>
	/// A value of 1 to 3 enables NPC[value - 1]. Zero, or any other value, enables none.
	/// </summary>
	public int[] IaLevel;
	public GameObject[] NPC;
	public bool DebugMode;
	private GameObject ResultScreen;
	private GameObject ControlScreen;
	private GameObject SCWellDone;
	private GameObject SCGameOver;
	private GameObject BtRestart;
	private GameObject BtHome;
	private GameObject BtPlay;
	private GameObject BoutonsContainer;
	private GameObject Stars;
	private GameObject PauseGUI;
	/// <summary>
	/// Set by the first FinishGame call so that later crashes or timeouts do not rebuild the result
	/// screen.
	/// </summary>
	private bool IsGameOver;
	/// <summary>
	/// TimeToFinish keeps the level's limit for scoring, while TimeLeft counts down from it and
	/// TempsMis counts up from zero.
	/// </summary>
	private int TimeToFinish;
	private int TimeLeft;
	private TextMesh TimeText;
	private int TempsMis;
	public bool gameEnded;
	public bool gameFinished;
	private int totalArches;
	private Transform archeCont;
	private UnityScript.Lang.Array arches = new UnityScript.Lang.Array();
	private GameObject FlecheParking;
	private int ArcheOk;
	private GameObject ZoneParking;
	/// <summary>
	/// Starts at 100 and is lowered only in easy mode by GameOver. Win grants extra stars only
	/// while it is still 100.
	/// </summary>
	private int CarEnergy = 100;
	private GameObject CarBarre;
	private GameObject GaugeComplet;
	public bool isEasy = true;
	/// <summary>
	/// Indexed by ParkingSize - 1. Its x goes to the zone's z scale and its y to the zone's x
	/// scale.
	/// </summary>
	public Vector2[] parkingScale;
	private int minutes;
	private int secondes;
	private GameObject NextTarget;
	public virtual void Start()
	{
		this.UiStuff();
		// Debug mode uses the inspector's cLevel and cTime instead of GameManager's level and
		// LevelTime.
		if (this.DebugMode)
		{
			UnityEngine.Object.Instantiate(Resources.Load("Level_" + this.cLevel, typeof(GameObject)));
			this.TimeLeft = (this.TimeToFinish = this.cTime);
		}
		else
		{
			this.cLevel = GameManager.currentLevel;
			UnityEngine.Object.Instantiate(Resources.Load("Level_" + this.cLevel, typeof(GameObject)));
			this.TimeLeft = (this.TimeToFinish = this.LevelTime[this.cLevel]);
			this.isEasy = GameManager.isEasy;
			if (!this.isEasy)
			{
				GameObject.Find("GaugeEnergy").SetActive(false);
			}
			int tt = 0;
			for (int i = 0; i < this.LevelTime.Length; i++)
			{
				tt += this.LevelTime[i];
			}
			// Levels 3, 6, 9 and so on send the rating prompt.
			if (this.cLevel % 3 == 0)
			{
				GameObject.Find("_RatePop").SendMessage("rateplease", GameManager.GameUrl);
			}
		}
		this.Car = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Car_" + this.VoitureLevel[this.cLevel], typeof(GameObject)));
		this.Car.transform.position = GameObject.Find("Pstart").transform.position;
		this.Car.transform.rotation = GameObject.Find("Pstart").transform.rotation;
		// The start marker is read before it is disabled, because GameObject.Find returns only
		// active objects.
		GameObject.Find("Pstart").SetActive(false);
		// Win finds the car again by this exact name.
		this.Car.name = "Car";
		this.CarScript = (CarControl)this.Car.GetComponent(typeof(CarControl));
		this.CarBarre = GameObject.Find("Barre");
		GameObject.Find("Vcontroller").SendMessage("StartController");
		GameObject.Find("BoiteVitesse").SendMessage("StartBoite");
		GameObject.Find("CarCamera").SendMessage("StartCam");
		this.InitIA();
		this.ZoneParking = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Parking", typeof(GameObject)));
		this.ZoneParking.BroadcastMessage("StartParking");
		// ParkingSize 2, for example, places the zone at EndPos/place2 and scales it from
		// parkingScale[1].
		this.ZoneParking.transform.position = GameObject.Find("EndPos/place" + this.CarScript.ParkingSize).transform.position;
		this.ZoneParking.transform.rotation = GameObject.Find("EndPos/place" + this.CarScript.ParkingSize).transform.rotation;
		this.ZoneParking.transform.localScale = new Vector3(this.parkingScale[this.CarScript.ParkingSize - 1].y, 1, this.parkingScale[this.CarScript.ParkingSize - 1].x);
		GameObject.Find("EndPos").SetActive(false);
		this.FlecheParking = GameObject.Find("ArrowDirection");
		// Must run after FlecheParking is assigned, since it sends changeTarget to the arrow.
		this.lookcheckpoint();
		this.FlecheParking.SendMessage("StartLook");
		// Stays hidden until Spotted has counted every checkpoint.
		this.ZoneParking.SetActive(false);
		if (Application.platform == RuntimePlatform.Android)
		{
			GameManager.AdCache();
		}
		// First tick comes one second after start, then once per second.
		this.InvokeRepeating("Clock", 1, 1);
		Debug.Log("Démarage level");
		GameManager.LogPage("Level/" + GameManager.currentLevel);
	}
	/// <summary>
	/// The loop matches k against the level's value, so only NPC[value - 1] is activated, and only
	/// for values 1 to 3.
	/// </summary>
	public virtual void InitIA()
	{
		if (this.IaLevel[this.cLevel] == 0)
		{
			return;
		}
		int i = this.IaLevel[this.cLevel];
		for (int k = 1; k < 4; k++)
		{
			if (k == i)
			{
				this.NPC[k - 1].SetActive(true);
			}
		}
	}
	/// <summary>
	/// Runs first in Start and caches each reference before hiding it, because GameObject.Find
	/// cannot locate these objects once they are inactive.
	/// </summary>
	public virtual void UiStuff()
	{
		this.ResultScreen = GameObject.Find("ResultScreen");
		this.BtRestart = GameObject.Find("BtRestart");
		this.BtHome = GameObject.Find("BtHome");
		this.BtPlay = GameObject.Find("BtPlay");
		this.BoutonsContainer = GameObject.Find("Boutons");
		this.BoutonsContainer.SetActive(false);
		this.Stars = GameObject.Find("Stars");
		this.TimeText = (TextMesh)GameObject.Find("TimeLeft").GetComponent(typeof(TextMesh));
		this.SCWellDone = GameObject.Find("SC_WellDone");
		this.SCGameOver = GameObject.Find("SC_GameOver");
		this.ResultScreen.SetActive(false);
		this.SCWellDone.SetActive(false);
		this.SCGameOver.SetActive(false);
		this.ControlScreen = GameObject.Find("Controles");
		this.PauseGUI = GameObject.Find("PauseScreen");
		this.PauseGUI.SetActive(false);
	}
	public virtual void PauseGame()
	{
		// Time.timeScale 0 also halts the Clock invocation and any WaitForSeconds in progress,
		// since both run on scaled time.
		Time.timeScale = 0;
		this.PauseGUI.SetActive(true);
	}
	public virtual void UnPauseGame()
	{
		Time.timeScale = 1;
		this.PauseGUI.SetActive(false);
	}
	/// <summary>
	/// With a 40 second limit, the first tick shows 00:39 and the fortieth shows 00:00. The
	/// forty-first tick drops TimeLeft to -1 and ends the game.
	/// </summary>
	public virtual void Clock()
	{
		this.TimeLeft--;
		this.TempsMis++;
		if (this.TimeLeft < 0)
		{
			StartCoroutine(this.FinishGame("Time's up !"));
			this.CancelInvoke("Clock");
		}
		else
		{
			this.TimeText.text = this.formatTime(this.TimeLeft);
		}
	}
	public virtual IEnumerator Win()
	{
		Debug.Log("Player WIN !");
		// The gameFinished flag makes repeated triggers do nothing.
		if (!this.gameFinished)
		{
			this.CancelInvoke("Clock");
			this.gameFinished = true;
			this.SCGameOver.SetActive(false);
			this.SCWellDone.SetActive(true);
			this.ResultScreen.SetActive(true);
			GameObject.Find("Car").SendMessage("StopCar");
			TextMesh PlayerResult = (TextMesh)GameObject.Find("PlayerTime").GetComponent(typeof(TextMesh));
			PlayerResult.text = "Your Time : " + this.formatTime(this.TempsMis) + " Min";
			float percent = this.percent(this.TimeLeft, this.TimeToFinish);
			this.TweenToPos(this.ResultScreen.transform, this.ResultScreen.transform.position);
			this.ControlScreen.SetActive(false);
			yield return new WaitForSeconds(0.75f);
			GameObject starsIndicator = GameObject.Find("StarsPlayer/TP Sprite");
			AudioSource StarSound = (AudioSource)GameObject.Find("StarSound").GetComponent(typeof(AudioSource));
			TPSprite tp = (TPSprite)starsIndicator.GetComponent(typeof(TPSprite));
			// Stars start at "1". More than 10% of the time left gives "2", more than 15% gives
			// "3", and more than 25% gives "4". For example, 8 seconds left of 40 is 20%, which
			// gives "3".
			string SaveStars = "1";
			Debug.Log("Mode " + this.isEasy);
			if (this.isEasy)
			{
				// Any energy lost in easy mode keeps the result at one star.
				if (this.CarEnergy < 100)
				{
					Debug.Log(this.CarEnergy);
				}
				else
				{
					if (!(percent <= 10))
					{
						tp.anim.GoToAndStop(1);
						StarSound.Play();
						SaveStars = "2";
						yield return new WaitForSeconds(0.75f);
					}
					if (!(percent <= 15))
					{
						tp.anim.GoToAndStop(2);
						StarSound.pitch = 1.15f;
						StarSound.Play();
						SaveStars = "3";
						yield return new WaitForSeconds(0.5f);
					}
					if (!(percent <= 25))
					{
						StarSound.pitch = 1.25f;
						StarSound.Play();
						SaveStars = "4";
						tp.anim.GoToAndStop(3);
					}
				}
			}
			else
			{
				if (!(percent <= 10))
				{
					tp.anim.GoToAndStop(1);
					StarSound.Play();
					SaveStars = "2";
					yield return new WaitForSeconds(0.75f);
				}
				if (!(percent <= 15))
				{
					tp.anim.GoToAndStop(2);
					StarSound.pitch = 1.15f;
					StarSound.Play();
					SaveStars = "3";
					yield return new WaitForSeconds(0.5f);
				}
				if (!(percent <= 25))
				{
					StarSound.pitch = 1.25f;
					StarSound.Play();
					SaveStars = "4";
					tp.anim.GoToAndStop(3);
				}
			}
			// Star counts are stored as strings and compared as integers, so a stored value only
			// ever rises.
			if (int.Parse(GameManager.levelStars[this.cLevel - 1]) < int.Parse(SaveStars))
			{
				Debug.Log("New Record");
				GameManager.levelStars[this.cLevel - 1] = SaveStars;
			}
			// A stored time of zero means no time has been recorded yet, so the first win always
			// records one.
			if (GameManager.levelTimes[this.cLevel - 1] == 0)
			{
				GameManager.levelTimes[this.cLevel - 1] = this.TempsMis;
			}
			else
			{
				if (GameManager.levelTimes[this.cLevel - 1] > this.TempsMis)
				{
					GameManager.levelTimes[this.cLevel - 1] = this.TempsMis;
					Debug.Log("New Time Record");
				}
			}
			// Writes "1" into the slot at cLevel, one past the current level's own slot, whatever
			// it held before.
			GameManager.levelStars[this.cLevel] = "1";
			GameManager.saveProgress();
			yield return new WaitForSeconds(1.5f);
			this.BoutonsContainer.SetActive(true);
			this.TweenToPos(this.BoutonsContainer.transform, this.BoutonsContainer.transform.position);
			yield break;
		}
	}
	public virtual float percent(int val, int refe)
	{
		Debug.Log("Temp allouer " + refe + " Temps restant " + val);
		// Integer division runs before the conversion to float, so the result is always a whole
		// percentage: 7 of 40 seconds gives 700 / 40 = 17, not 17.5. A refe of zero throws
		// DivideByZeroException.
		float result = val * 100 / refe;
		Debug.Log("Soit " + result + " %");
		return result;
	}
	public virtual void GameOver(float impact)
	{
		if (this.isEasy)
		{
			// Damage is impact times 4, truncated. An impact of 5 takes energy from 100 to 80 and
			// sets the bar's x scale to 0.8.
			this.CarEnergy = (int)(this.CarEnergy - impact * 4);
			Debug.Log("Car Energy" + this.CarEnergy);
			float per = this.percent(this.CarEnergy, 100);
			// At 1% or below the bar is set to zero, so it never gets a negative scale.
			if (per <= 1)
			{
				Vector3 scale = this.CarBarre.transform.localScale;
				scale.x = 0;
				this.CarBarre.transform.localScale = scale;
			}
			else
			{
				Vector3 scale = this.CarBarre.transform.localScale;
				scale.x = per / 100;
				this.CarBarre.transform.localScale = scale;
			}
			// Energy below 2 ends the run. IsDriveable stays false until a navigation coroutine
			// resets it.
			if (this.CarEnergy < 2)
			{
				CarControl.IsDriveable = false;
				this.CarScript.StopCar();
				StartCoroutine(this.FinishGame("Crashed !"));
			}
		}
		else
		{
			// In hard mode any call ends the run at once, whatever the impact.
			StartCoroutine(this.FinishGame("Crashed !"));
		}
	}
	public virtual IEnumerator FinishGame(string mode)
	{
		if (!this.IsGameOver)
		{
			this.CancelInvoke("Clock");
			this.SCWellDone.SetActive(false);
			this.SCGameOver.SetActive(true);
			// The play button is hidden on the game over screen.
			this.BtPlay.SetActive(false);
			this.IsGameOver = true;
			this.ResultScreen.SetActive(true);
			this.CarScript.StopCar();
			TextMesh Reason = (TextMesh)GameObject.Find("Reason").GetComponent(typeof(TextMesh));
			Reason.text = mode;
			this.TweenToPos(this.ResultScreen.transform, this.ResultScreen.transform.position);
			this.ControlScreen.SetActive(false);
			yield return new WaitForSeconds(3f);
			this.BoutonsContainer.SetActive(true);
		}
	}
	/// <summary>
	/// 75 gives "01:15". Minutes above 99 print with more digits.
	/// </summary>
	public virtual string formatTime(int sec)
	{
		this.minutes = sec / 60;
		this.secondes = sec % 60;
		return string.Format("{0:00}:{1:00}", this.minutes, this.secondes);
	}
	/// <summary>
	/// Checkpoints are the children of SpotParcours in sibling order. The first becomes the arrow's
	/// target and the rest start disabled.
	/// </summary>
	public virtual void lookcheckpoint()
	{
		this.totalArches = GameObject.Find("SpotParcours").transform.childCount;
		this.archeCont = GameObject.Find("SpotParcours").transform;
		for (int i = 0; i < this.archeCont.childCount; i++)
		{
			this.arches.Add(this.archeCont.GetChild(i).gameObject);
			GameObject go = this.arches[i] as GameObject;
			if (i == 0)
			{
				this.FlecheParking.SendMessage("changeTarget", go.transform);
			}
			if (i > 0)
			{
				go.SetActive(false);
			}
		}
	}
	/// <summary>
	/// Each call reveals the next checkpoint. With three checkpoints, the calls reveal checkpoints
	/// 1 and 2. The third call makes ArcheOk equal totalArches, which shows the parking zone and
	/// points the arrow at it.
	/// </summary>
	public virtual void Spotted()
	{
		this.ArcheOk++;
		int i = this.ArcheOk;
		if (i < this.totalArches)
		{
			GameObject go = this.arches[i] as GameObject;
			go.SetActive(true);
			this.NextTarget = go;
			this.FlecheParking.SendMessage("changeTarget", this.NextTarget.transform);
		}
		if (this.totalArches == this.ArcheOk)
		{
			this.ZoneParking.gameObject.SetActive(true);
			this.FlecheParking.SendMessage("changeTarget", this.ZoneParking.transform);
		}
	}
	/// <summary>
	/// The object drops to y = -10 and then eases back to dest over 0.75 seconds. Callers pass the
	/// object's own position, read before the drop, so it slides up into place.
	/// </summary>
	public virtual void TweenToPos(Transform ob, Vector3 dest)
	{
		Vector3 position = ob.transform.position;
		position.y = -10;
		ob.transform.position = position;
		TweenParms parms = new TweenParms();
		parms.Prop("position", dest);
		parms.Ease(EaseType.EaseOutQuart);
		HOTween.To(ob.transform, 0.75f, parms);
	}
	public virtual void showAd(string st)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			GameManager.ShowAd(st);
		}
	}
	/// <summary>
	/// The level counter rises before loading. Going past NombreLevel sends the Loading scene on to
	/// Home instead of Game.
	/// </summary>
	public virtual IEnumerator NextLevel()
	{
		GameManager.currentLevel++;
		this.showAd("ok");
		yield return new WaitForSeconds(1.5f);
		// IsDriveable is a static field, so it keeps its value across scene loads and is reset to
		// true here.
		CarControl.IsDriveable = true;
		if (GameManager.currentLevel > GameManager.NombreLevel)
		{
			GameManager.levelToLoad = "Home";
		}
		else
		{
			GameManager.levelToLoad = "Game";
		}
		Application.LoadLevel("Loading");
	}
	/// <summary>
	/// Same sequence as RestartGame, but it loads the Home scene.
	/// </summary>
	public virtual IEnumerator GoHome()
	{
		this.showAd("agr");
		yield return new WaitForSeconds(1.5f);
		CarControl.IsDriveable = true;
		Application.LoadLevel("Home");
	}
	public virtual IEnumerator RestartGame()
	{
		this.showAd("agr");
		yield return new WaitForSeconds(1.5f);
		CarControl.IsDriveable = true;
		Application.LoadLevel("Game");
	}
	public virtual void RateFromGame()
	{
		Application.OpenURL(GameManager.GameUrl);
	}
	public virtual void Main()
	{
	}
}
