/*
 * Shows the player's heart count as a row of heart images (five by default) plus an "xN" counter
 * for hearts beyond them, and animates changes one heart at a time. OnEnable draws the stored
 * count at once, then animates any hearts HartAddTimer reports as gained in the meantime. While
 * the count is below five, Update polls HartAddTimer once per second to show the refill countdown
 * and to animate newly added hearts. ChangeHartView either redraws at once, or stops any running
 * animation and starts hartEffect from the current hartValue to the new count. hartValue takes the
 * target as soon as an animation starts, so a later call animates from that target.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Lobby
{
	public class UIHartView : MonoBehaviour
	{
		//内部情報
		//ハート数
		public int hartValue;


		[Header("UIハートオブジェクト参照")]
		//UIオブジェクト参照
		public GameObject[] objImgHarts = new GameObject[5];
		public GameObject objHartAddCount;

		[Header("UI追加分カウンタ参照")]
		//"+X"の入っているTextオブジェクト
		public Text textHartAddCount;

		[Header("UIハート追加エフェクト参照")]
		//ハート追加演出用のGameObject
		public GameObject[] objAddEffect = new GameObject[6];

		[Header("ハート現象エフェクト参照")]
		//ハート現象演出用GameObject
		public GameObject[] objSubEffect = new GameObject[6];

		[Header("UI残り時間表示関連")]
		//追加時間表示用UI参照
		public GameObject objHartTimeDiff;
		public Text textHartTimeDiff;

		[Header("ハートスプライト設定")]
		public Sprite hartSpriteOn;
		public Sprite hartSpriteOff;

		[Header("複数時、演出遷移間隔")]
		public float nextWaitTime =0.25f;

		//サブ
		//UIImageのキャッシュ
		private Image[] _hartImages;
		//演出駆動用コルーチン
		private IEnumerator colHartEffect;
		//カウンタ駆動-指定時間毎に切り替え行う
		private float timeCountSpan = 1.0f;
		/// <summary>
		/// Game time at which the next countdown refresh is due; it starts at zero, so the first
		/// Update refreshes at once.
		/// </summary>
		private float nextCountTime;



		// Use this for initialization
		void Awake() {
			_hartImages = new Image[objImgHarts.Length];
			for (int i = 0; i < objImgHarts.Length ; i++) {
				_hartImages [i] = objImgHarts [i].GetComponent<Image> ();
			}
		}

		/// <summary>
		/// 有効化時にハート数を取得して表示し、追加分があれば演出を行う
		/// </summary>
		void OnEnable() {
			// The saved count is drawn with no animation first, so the animation started below
			// covers only the hearts gained since.
			hartValue = DataBase.Instance._PlayerInfo.heart_num;
			ChangeHartView (hartValue,false);
			Debug.Log ("元ハート数:" + hartValue );
			//先に、追加分がないか確認し、追加されている場合は演出を行う
			int newCount = hartValue + HartAddTimer.CheckAddCount ();
			if (hartValue < newCount) {
				ChangeHartView (newCount, true);
				Debug.Log ("新ハート数:" + newCount );
				hartValue = newCount;
			}
		}

		// Update is called once per frame
		void Update() {
			//アクティブな状態でのみ動作を行う
			if (this.gameObject.activeInHierarchy) {
				//ハート数がMAX未満なら残り時間を表示を行う
				if (hartValue < 5) {
					//指定毎に切り替えを行う
					if (nextCountTime <= Time.time) {
						if (!objHartTimeDiff.activeSelf) {
							objHartTimeDiff.SetActive (true);
						}
						textHartTimeDiff.text = HartAddTimer.GetAddTimeDiff ();
						// Moves the due time on by one span from the previous due time, which
						// keeps refreshes on a one-second grid: due at 3.0, frame at 3.02, next
						// due at 4.0.
						if (nextCountTime < Time.time + timeCountSpan) {
							nextCountTime += timeCountSpan;
						} else {
							nextCountTime = Time.time + timeCountSpan;
						}
						//タイマー値が異なった場合は
						if (HartAddTimer.CheckAndUpdate()) {
							ChangeHartView (HartAddTimer.hartCount, true);
							hartValue = HartAddTimer.hartCount;
						}

					}
				} else {
					//ハート数がMAXになったら非表示
					if (objHartTimeDiff.activeSelf) {
						objHartTimeDiff.SetActive (false);
					}

				}

			}

		}
			
		/// <summary>
		/// ハートのスプライトと表示を切り替える、＋分はテキスト
		/// </summary>
		/// <param name="hartCount">Hart count.</param>
		/// <param name="effect">If set to <c>true</c> effect.</param>
		public void ChangeHartView(int hartCount, bool effect = false)
		{
			//演出指定の場合、外部でオンにした場合
			if (effect) {
				if (colHartEffect != null) {
					StopCoroutine (colHartEffect);
				}
				// The coroutine is built before hartValue is overwritten, so it receives the old
				// count as its start. Stopping the previous coroutine first keeps two animations
				// from writing to the same images.
				colHartEffect = hartEffect (hartValue, hartCount,nextWaitTime);
				StartCoroutine (colHartEffect);
				//演出中は数値を見ない
				hartValue = hartCount;
			}
			//演出無し指定
			else{
				//－＋何れでも
				if (hartCount < objImgHarts.Length) {
					for (int i = 0; i < objImgHarts.Length; i++) {
						if (i < hartCount) {
							_hartImages [i].sprite = hartSpriteOn;
						} else {
							_hartImages [i].sprite = hartSpriteOff;
						}
					}
					if (objHartAddCount.activeSelf) {
						objHartAddCount.SetActive(false);
					}
				} else {
					// Five or more: every image is lit and only the surplus goes to the counter,
					// so 7 gives five lit hearts and x2, and exactly five hides the counter.
					for (int i = 0; i < objImgHarts.Length; i++) {
						_hartImages [i].sprite = hartSpriteOn;
					}
					if (hartCount > objImgHarts.Length) {
						int plusNum = hartCount - objImgHarts.Length;
						textHartAddCount.text = "x" + plusNum.ToString ();
						if (!objHartAddCount.activeSelf) {
							objHartAddCount.SetActive (true);
						}
					} else {
						if (objHartAddCount.activeSelf) {
							objHartAddCount.SetActive (false);
						}
					}
				}
				hartValue = hartCount;
			}
		}

		//外部公開用ここまで

		/// <summary>
		/// ハート現象-Coroutine
		/// </summary>
		/// <returns>The effect.</returns>
		/// <param name="nowCount">Now count.</param>
		/// <param name="newCount">New count.</param>
		private IEnumerator hartEffect(int nowCount,int newCount,float waitTime) {
			Debug.Log ("現ハート数" + nowCount.ToString ());
			Debug.Log ("新ハート数" + newCount.ToString ());
			if (nowCount < newCount) {
				int diff = newCount - nowCount;

				for (int i = 0; i < diff; i++) {
					//演出を行う数値から1,2,3と増えていくので、やるべき量に相当する値を足していく
					//通常なら１区分分　5(最大)+1 を超えたら+を切る
					if (nowCount + i >= 0) {
						if (nowCount + i <= objImgHarts.Length) {
							objAddEffect [nowCount + i].SetActive (true);
							//元ハート数と現在の結果数を照らし合わせて、
							if (nowCount + i < objImgHarts.Length) {
								_hartImages [nowCount + i].sprite = hartSpriteOn;
							} else {
								// Here k equals the image count, so this is the first surplus
								// heart and shows x1; going from 4 to 7, the passes light heart
								// five, show x1, then show x2.
								textHartAddCount.text = "x" + (nowCount + i - (objImgHarts.Length - 1)).ToString ();
								objHartAddCount.SetActive (true);
							}
						}
						//ハート＋のやるべき数と同じかそれ以上増えた場合
						else {
							textHartAddCount.text = "x" + (nowCount + i - (objImgHarts.Length - 1)).ToString ();
							objAddEffect [objImgHarts.Length].SetActive (true);
						}
						//やるべきの量になったら、ループ終了
						if (nowCount + i >= newCount) {
							break;
						}
						//指定秒待つ
						yield return new WaitForSeconds (waitTime);
					} else {
						Debug.Log ("ハート加算演出：値が不正です");
					}
				}

			} else {
				int diff = nowCount - newCount;
				for (int i = 0; i < diff; i++) {
					if (nowCount-i > 0) {
						//5+1以下の場合
						if (nowCount-i <=  objImgHarts.Length+1) {
							objSubEffect [nowCount - 1 -i].SetActive (true);
							//＋状態
							if (nowCount - i > objImgHarts.Length) {
								textHartAddCount.text = "x" + (nowCount - i - objImgHarts.Length - 1).ToString ();
								objHartAddCount.SetActive (false);
							}
							//+状態ではないなら
							else {
								_hartImages [nowCount - 1 - i].sprite = hartSpriteOff;
							}
						} 
						//6つ目以上の現象の場合
						else {
							textHartAddCount.text = "x" + (nowCount - i - objImgHarts.Length -1).ToString ();
							objSubEffect [objImgHarts.Length].SetActive (true);
						}
						if (nowCount - i <= 0) {
							break;
						}
						yield return new WaitForSeconds (waitTime);
					} else {
						Debug.Log ("ハート減産演出：値が不正です");
						break;

					}
				}

			}
			yield break;
		}



	}
		
}
