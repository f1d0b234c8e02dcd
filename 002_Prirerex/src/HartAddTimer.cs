/*
 * Keeps a capped heart count that refills one heart per fixed interval, using UnbiasedTime for the
 * current time and DataBase for storage. The methods share static state: hartCount, prevTime (the
 * base the refill timer counts from) and nextTime (when the next heart is due). CheckAddCount
 * loads the stored values, adds a heart for each elapsed interval and saves. AddHart, MaxHart and
 * SubHart change the count and save, and they reset prevTime when the count reaches the cap or
 * leaves it. GetAddTimeDiff and CheckAndUpdate read nextTime, which is set only by CheckAddCount
 * and by SubHart when it resets the timer.
 */
using System;
using UnityEngine;

//ハートの加算
public static class HartAddTimer {

    public static DateTime prevTime;
    static DateTime nextTime;
    public static int hartCount;

    /// <summary>
    /// _hartMax caps the timed refill and _hartTotalMax caps AddHart; both are 5, so AddHart cannot
    /// push the count above the refill cap.
    /// </summary>
    private static int _hartMax = 5;
    private static int _hartTotalMax = 5;
    /// <summary>
    /// One heart is added per 15 minutes elapsed since prevTime.
    /// </summary>
    static TimeSpan _oneAddTime = new TimeSpan(0,15,0);
	// 過去に記録してデータ管理時間が未来にある場合、復帰させる為の時間
	static TimeSpan _revisionTime = new TimeSpan(24,0,0);  // プラス24時間

	//Ⅰハートの加算確認
    public static int CheckAddCount(){
		Debug.Log("ハート回復（増加）確認");

		// 保存されているデータを読み込む
		LoadParams();

        int addCount = 0;
        if( hartCount >= _hartMax ){  // 最大値に達している
            Debug.Log("ハート数上限に達しています");
        }else if( prevTime + _oneAddTime > UnbiasedTime.Instance.Now() ){  // まだ時間が経過していない
            Debug.Log("ハート加算分はまだありません");
        }else{  // まだ加算できるハートがある

            DateTime nowTime = UnbiasedTime.Instance.Now();
            DateTime basisTime = prevTime;
            Debug.Log("基準時刻 : " + basisTime);
            Debug.Log("現在時刻 : " + nowTime);

            // Steps basisTime forward one interval per pass and counts each interval that has
            // fully elapsed. Example: prevTime 10:00, now 10:40, 2 hearts; passes reach 10:15 and
            // 10:30 (two adds), then 10:45 is past now, so prevTime becomes 10:30 and the 10 spare
            // minutes carry toward the next heart. If the cap is reached first, prevTime is reset
            // to now instead.
            for(int i = 0; i <= _hartMax; i++){
                basisTime += _oneAddTime;
                if(_hartMax <= hartCount + addCount)
                {	// 最大値加算分が存在する場合、基準時刻を現在時刻で更新
					prevTime = UnbiasedTime.Instance.Now();	Debug.Log("新基準時刻(NowTime) : " + prevTime);	break;
				}
                if( basisTime > nowTime ){
					prevTime = basisTime - _oneAddTime;		Debug.Log("新基準時刻 : " + prevTime);	break;
				}
				if(basisTime <= nowTime){addCount++;}// ハート追加時刻
            }
            Debug.Log("ハート加算数：" + addCount);
            hartCount += addCount;
            Debug.Log("ハート数更新 : " + hartCount);

            // それぞれの項目を保存
            SaveParams(prevTime);
        }
        
        // Below the cap the next heart is due one interval after prevTime; at the cap nextTime is
        // set to prevTime itself rather than a later due time.
        if(hartCount < _hartMax){
            nextTime = prevTime + _oneAddTime;
        }else{
            nextTime = prevTime;
        }
		// Returns the number of hearts added, which is 0 when the count is already at the cap or
		// no interval has elapsed.
		return addCount;
    }

	//Ⅱハートの増加処理
	public static void AddHart(int count){
		// Any overflow is clamped to _hartTotalMax rather than rejected.
		if(hartCount + count <= _hartTotalMax){
			hartCount += count;
		}else{
			hartCount = _hartTotalMax;
            Debug.Log("ハート：加算数が最大値を上回るので最大値を設定");
		}
		// Reaching the cap restarts the timer base at now, so refill time gathered below the cap
		// is not carried past it.
		if( hartCount >= _hartMax ){
			prevTime = UnbiasedTime.Instance.Now();
            Debug.Log("ハート：タイマー基準値リセット");
            // 保存
			SaveParams(prevTime);
		}else{
			// 保存
			SaveParams();
		}

        Debug.Log("ハート加算 : +" + count + " 現在 : " + hartCount);
	}

	//Ⅲハートの最大化処理
	public static bool MaxHart(){
		// Returns false and saves nothing when the count is already at or above the cap.
		if(hartCount < _hartMax){
			hartCount = _hartMax;
			prevTime = UnbiasedTime.Instance.Now();
            Debug.Log("ハート：タイマー基準値リセット");
			// 保存
			SaveParams(prevTime);
            Debug.Log("ハートMAX化 現在 : " + hartCount);
			return true;
		}else{
			Debug.Log("ハートMAX化 : ハートは既にMAX以上でした");
			return false;
		}
	}

	//Ⅳハートの減少処理
	public static bool SubHart(int count){
		if(hartCount > 0){
			// Decided before the count drops: leaving the cap starts a fresh full interval from
			// now, while spending below the cap keeps the interval already running.
			var doResetTimer = (hartCount >= _hartMax && prevTime < UnbiasedTime.Instance.Now()) ? true : false;

			// Spending more than the current count clamps it to 0 instead of failing.
			if(hartCount >= count){
				hartCount -= count;
			}else{
				hartCount = 0;
			}

			if(doResetTimer){
				prevTime = UnbiasedTime.Instance.Now();
				nextTime = prevTime + _oneAddTime;
                Debug.Log("ハート：タイマー基準値リセット");
				// 保存
				SaveParams(prevTime);
			}else{
				// 保存
				SaveParams();
			}

            Debug.Log("ハート減算 : " + count.ToString() + " 現在 : " + hartCount);
			return true;
		}else{
            Debug.Log("ハートがありません");
			return false;
		}
		
	}


	//Ⅴ（時間差分：文字列取得）
	public static string GetAddTimeDiff(){
        // Returns an empty string when nextTime is not in the future. Otherwise only the largest
        // unit is shown: whole days, whole hours, or minutes:seconds with the seconds padded to
        // two digits (12 min 5 s gives 12:05). Under a minute it shows seconds alone, and under a
        // second it shows "--".
        string timeDiff = string.Empty;

		if(nextTime > UnbiasedTime.Instance.Now()){
            TimeSpan leftTime = nextTime - UnbiasedTime.Instance.Now();
            if( leftTime.Days > 0 ){
                timeDiff = leftTime.Days.ToString() + "日";
            } else if( leftTime.Hours > 0 ){
                timeDiff = leftTime.Hours.ToString() + "時間";
            } else if( leftTime.Minutes > 0 ){
                if( leftTime.Seconds > 9 ){
                    timeDiff = leftTime.Minutes.ToString() + ":" + leftTime.Seconds.ToString();
                }else{
                    timeDiff = leftTime.Minutes.ToString() + ":0" + leftTime.Seconds.ToString();
                }
            }else if( leftTime.Seconds > 0 ){
                timeDiff = leftTime.Seconds.ToString() + "秒";
            }else{
                timeDiff = "--";
            }
        }
        
		return timeDiff;
	}

	//Ⅵ
	public static bool CheckAndUpdate(){
			// ハートは満タン
		if(hartCount >= _hartMax 
			// または、ハート回復日時にまだ到達していない
			|| UnbiasedTime.Instance.Now() < nextTime)
		{
			// ここでfalseで終了
			return false;
		}
        //----------------
        //ハートヒール処理
        //----------------
		CheckAddCount(); return true;
	}






	//Ⅶ(保存処理:起動時の基準時間)
	public static void LoadParams(){
        // An empty stored time means no record yet, so the timer starts from now.
        if (DataBase.Instance._PlayerInfo.heart_datetime != string.Empty)
        {
            DateTime recordTime = DataBase.Instance.GetHeartRecordTime();
            Debug.Log(string.Format("保存してある日時 {0}/{1}/{2} {3}:{4}.{5}",
                recordTime.Year, recordTime.Month, recordTime.Day, recordTime.Hour, recordTime.Minute, recordTime.Second));
			// 保存してある日時が未来ではない場合に処理
			if(recordTime <= UnbiasedTime.Instance.Now())
			{
				prevTime = recordTime;
			}else{
				// A stored time later than now moves prevTime a day past now, so no heart refills
				// until that later time has passed.
				Debug.Log("ハート管理時間が未来にある為、現在時刻+1日を設定");
				prevTime = UnbiasedTime.Instance.Now() + _revisionTime;
			}
        }else{
			prevTime = UnbiasedTime.Instance.Now();
		}
		// 保存してあるハートの数
        hartCount = DataBase.Instance._PlayerInfo.heart_num;
	}

    //Ⅷ(データの保存処理)
    private static void SaveParams(DateTime time){
        // Stores the timer base together with the count; the overload without a time leaves the
        // stored timer base unchanged.
        DataBase.Instance.SetHeartRecordTime(time);
        DataBase.Instance._PlayerInfo.heart_num = hartCount;
        DataBase.Instance.SavePlayerInfo();
    }

	//Ⅸ（記録時間更新無し保存処理）
	private static void SaveParams(){
		DataBase.Instance._PlayerInfo.heart_num = hartCount;
		DataBase.Instance.SavePlayerInfo();
	}
}
