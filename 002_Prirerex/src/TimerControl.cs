/*
 * Runs the round countdown and the fever-time gauge for MainControl, and advances them through
 * ManualUpdate. Reset sets both limits, the cheer sprite and the digit display, and Play and Pause
 * then switch between the on and off digit sets. PlayFiverTime starts the fever counter. On each
 * call, ManualUpdate lowers the time, reports time-over and fever events back to control, and
 * redraws the digits, fill rings and fever gauge. AddTime and SubTime change the remaining time
 * and fire their callbacks 0.1 seconds later.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
public class TimerControl : MonoBehaviour {
	public MainControl control;
	float TIME_LIMIT;
	public System.Action endAddTimeAction;
	public System.Action endSubTimeAction;

	[SerializeField]
	Text CountDownText;
	float time;
	float FIVER_TIME_LIMIT;
	float fiver_time;

	bool bPlay;
	bool bPlayFiverTime = false;

    //タイマー
    public bool drawZero = false;
    public Image[] uiImageScoreDigits;
    public Sprite[] numSprites;
    public Image[] uiImageScoreDigitsOff;
    public GameObject objOn;
    public GameObject objOff;
    public Image uiCircle;
    public Image uiCircleOff;
    
    //フィーバーゲージ
    public Image uiFiverGauge;
    public GameObject objOnFiver;

    public Image uiImageCheerChara;//設定されたキャラの画像を表示
    public Sprite[] CheerCharaSprites;//キャラ画像

    //時間切れ
    public GameObject objTimeUpPrev;

    public void SetCurrentTime(float _time)
    {
        time = _time;
    }
    public float GetCurrentTime()
    {
        return time;
    }
    public void Reset(){
		// Adding 0.9 means a limit of 60 starts at 60.9. The (int) truncation in the digit display
		// shows that as 60 for the first 0.9 seconds.
		TIME_LIMIT = GameSetting.TIME_LIMIT + 0.9f;
		FIVER_TIME_LIMIT = GameSetting.FIVER_TIME_LIMIT + 0.9f;
		fiver_time = 0;

		objOnFiver.SetActive (false);
		SetCurrentTime (TIME_LIMIT);
        // The cheer index from CharactorControl selects a sprite, so CheerCharaSprites needs an
        // entry for each index it can return.
        uiImageCheerChara.sprite = CheerCharaSprites[CharactorControl.get().GetCheerCharaIndex()];
        bPlay = false;
		bPlayFiverTime = false;

		time = TIME_LIMIT;
		CountDownText.text = string.Format("制限時間 {0:00.0} PL:{1}", time, DataBase.Instance.GetPlayerLevel());

        objOn.SetActive(true);
		objOff.SetActive(false);

        SetTimeDisplay( time );
        SetTimeDisplayOff( time );
    }
    public void Play(){
		bPlay = true;
        objOn.SetActive(true);
        objOff.SetActive(false);
    }
    public void Pause()
    {
		bPlay = false;
        objOn.SetActive(false);
        objOff.SetActive(true);
    }

    //フィーバータイム
    public void PlayFiverTime()
    {
		bPlayFiverTime = true;
    }
    public void PauseFiverTime()
    {
		bPlayFiverTime = false;
    }
	
	/// <summary>
	/// Returns true whenever the counter is below its limit, which includes the time after Reset
	/// before PlayFiverTime is ever called. It turns false once the limit is reached.
	/// </summary>
	public bool isFiverTime(){
		return (fiver_time >= FIVER_TIME_LIMIT) ? false : true;
	}

	public void AddTime(float add_time){
		time += add_time;
		// The coroutine is started by name, so its method must keep the name AddTimeEffect.
		StartCoroutine("AddTimeEffect");
	}
	IEnumerator AddTimeEffect(){
		yield return new WaitForSeconds(0.1f);
		if (endAddTimeAction != null) {
			endAddTimeAction ();
		}
	}

	public void SubTime(float add_time){
		
		time -= add_time;

        // Clamped to a small positive value instead of zero, so time-over is not reported here.
        // The next ManualUpdate subtracts deltaTime, reaches zero and goes through the normal
        // time-over check.
        if(time <= 0){
			time = 0.001f;
		}

		StartCoroutine("SubTimeEffect");
	}
	IEnumerator SubTimeEffect(){
		yield return new WaitForSeconds(0.1f);
		if (endSubTimeAction != null) {
			endSubTimeAction ();
		}
	}


	public void ManualUpdate(){
		if (bPlay) {
			
			time -= Time.deltaTime;

			if(time < 0){
				time = 0;
			}
			
			// Time-over is reported only in the IDLE step. In other steps time stays at zero and
			// the check repeats on every call. recv_TimeOver is called on every call while bPlay
			// stays true and the step is IDLE.
			if (time <= 0 && control.step == MainControl.STEP.IDLE) {
				time = 0;
				control.recv_TimeOver();
				CountDownText.text = string.Format("制限時間 TIMEOVER PL:{0}", DataBase.Instance.GetPlayerLevel());
			}else{
				CountDownText.text = string.Format("制限時間 {0:00.00} PL:{1}", time, DataBase.Instance.GetPlayerLevel());
			}
		}

		//タイムが少なくなったら警告表示
		if (0 < time && time <= 10) {
			// The warning depends on time alone, so it stays visible while paused with 10 seconds
			// or less left.
			objTimeUpPrev.SetActive (true);
		}
		else {
			objTimeUpPrev.SetActive (false);
		}

		if (bPlayFiverTime) {
			if (fiver_time < FIVER_TIME_LIMIT) {
				fiver_time += Time.deltaTime;

				// recv_FiverTimeCountDown runs on every call during the last 4 seconds, not once.
				// With a limit of 10.9, that starts when the counter reaches 6.9.
				if (fiver_time >= FIVER_TIME_LIMIT-4) {
					//終了4秒前からカウントダウン開始
					control.recv_FiverTimeCountDown();
				}

				if (fiver_time >= FIVER_TIME_LIMIT) {
					
					// Clamping keeps the gauge at exactly full. Clearing bPlayFiverTime stops this
					// block, and because fiver_time stays at the limit, only Reset lets the
					// counter run again.
					fiver_time = FIVER_TIME_LIMIT;
					Debug.Log("ccccccccccccccccccccccccccccccccccccc");
					control.recv_FiverTime();
					bPlayFiverTime = false;
				}
			}
		}

		if (bPlay) {
			SetTimeDisplay(time);
		} else {
			SetTimeDisplayOff (time);
		}
		SetFiverTimeDisplay (fiver_time);
	}

    public void SetTimeDisplay(float time)
    {

        // Digits are filled from index 0 as the ones place. For 12.7 seconds, displayTime is 12,
        // so digit 0 shows 2 and digit 1 shows 1. The second loop counts k = 2 and hides index 2
        // upward. numSprites is indexed by digit value, so it needs sprites for 0 to 9.
        int displayTime = (int)time;
        int num = Mathf.Max(0, displayTime);
        for (int j = 0; j < uiImageScoreDigits.Length; j++)
        {
            int sufferNum = num % 10;
            if (sufferNum == 0 && !drawZero && num == 0 && j > 0)
            {
                num /= 10;
                continue;
            }
            uiImageScoreDigits[j].gameObject.SetActive(true);
            uiImageScoreDigits[j].sprite = numSprites[sufferNum];
            num /= 10;
        }
        int k = 1;
        int score2 = displayTime;

        while (10 <= score2)
        {
            score2 /= 10;
            k++;
        }
        for (int j = k; j < uiImageScoreDigits.Length; j++)
        {
            uiImageScoreDigits[j].gameObject.SetActive(false);
        }

        // The ring is scaled against 30 seconds, so 15 seconds left gives a fill of 0.5.
        uiCircle.fillAmount = (time / 30);
    }

    public void SetTimeDisplayOff(float time)
    {

        // Uses the same digit logic as SetTimeDisplay, applied to the paused digit set and its
        // ring.
        int displayTime = (int)time;
        int num = Mathf.Max(0, displayTime);
        for (int j = 0; j < uiImageScoreDigitsOff.Length; j++)
        {
            int sufferNum = num % 10;
            if (sufferNum == 0 && !drawZero && num == 0 && j > 0)
            {
                num /= 10;
                continue;
            }
            uiImageScoreDigitsOff[j].gameObject.SetActive(true);
            uiImageScoreDigitsOff[j].sprite = numSprites[sufferNum];
            num /= 10;
        }
        int k = 1;
        int score2 = displayTime;

        while (10 <= score2)
        {
            score2 /= 10;
            k++;
        }
        for (int j = k; j < uiImageScoreDigitsOff.Length; j++)
        {
            uiImageScoreDigitsOff[j].gameObject.SetActive(false);
        }

        uiCircleOff.fillAmount = (time / 30);
    }

    public void SetFiverTimeDisplay(float fiver_time)
    {
        uiFiverGauge.fillAmount = (fiver_time / FIVER_TIME_LIMIT);
		// Relies on the declaration order of MainControl.STEP. The full-gauge marker shows only in
		// steps before FIVER_TIME_CUTIN.
		if (fiver_time >= FIVER_TIME_LIMIT && (int)control.step <(int)MainControl.STEP.FIVER_TIME_CUTIN) {
            objOnFiver.SetActive(true);
        }else{
            objOnFiver.SetActive(false);
        }
    }
}
