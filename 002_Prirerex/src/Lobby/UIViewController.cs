/*
 * Runs timed show and hide transitions for a dialog: instant, alpha fade, scale zoom, zoom with
 * fade, or a shader mask wipe through UIFadeMaskController. TransStart records the target state
 * and sets each type's start values and end time. Update then samples the type's curve every frame
 * until the end time and calls TransEnd, which applies the final state, re-enables buttons and
 * fires onTransEnd. Writing viewState directly also works, since Update starts a transition
 * whenever viewState differs from the last started state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
namespace Lobby {
	[System.Serializable]
	public class UIViewTransParams
	{
		public enum TransType
		{
			NONE,
			FADE,
			ZOOM,
			ZOOMFADE,
			MASKFADE,
		}

		public AnimationCurve tranceCurve;
		public float time = 1.0f;
		public TransType type = TransType.FADE;
		/// <summary>
		/// Scale factor that ZOOM and ZOOMFADE start from; the curve value blends it toward the
		/// base scale.
		/// </summary>
		public float zoomSise = 0.75f;
	}


	/// <summary>
	/// 遷移表示を制御するクラス
	/// </summary>
	public class UIViewController : MonoBehaviour {


		[Header("設定")]
		//Pauseなどの場合において、時間が経過した値を見るか通常の値を見るか
		public bool unscaledTime = true;
		[Header("オブジェクト、コンポーネント各種参照")]

		public GameObject dialogBase;
		/// <summary>
		/// Its alpha is the visibility used by every type; FADE and ZOOMFADE write the curve value
		/// to it directly.
		/// </summary>
		public CanvasGroup canvasGroup;
		public RectTransform rectTransformTarget;

		//フェード用
		public UIFadeMaskController uiFadeMaskC;

		//生成時の状態設定
		//＝トランジション遷移終了状態で表示-生成を行うか
		public bool autoStartTrans;

		//トランジション中でも操作を再度受け入れる
		[Header("トランジション中にTransStartを認可するかフラグ")]
		public bool 	transInTrans = true;


		//INトランジションに加え、OUTトランジションも設定する。
		[Header("INトランジション設定")]
		public UIViewTransParams inTransParam;
		[Header("OUTトランジション設定")]
		public UIViewTransParams outTransParam;


		//各種フラグ
		//画面に表示されているのか、インタラクティブ不可でも表示されているのか
		[Header("現在の状態フラグ：テスト用表示")]
		public bool view;

		//表示指定
		public bool viewState;

		//トランジション中か
		public bool nowTrans;

		//遷移時に動かすオブジェクトの初期スケール
		private Vector3 _baseScale;

		//遷移始束開始以降は最初の値を引き継ぐ
		private bool _prevViewState;

		//遷移終了時間見参照
		private float _fEndTime;

		//トランジション中にボタンを抑止するか
		[Header("トランジション中にボタンを抑止するか、及びその参照")]
		public bool buttonOffIsTrans = false;

		//操作抑止対象のボタン
		public Button[] targetButtons;



		// Use this for initialization
		void Awake () {

			//初期化
			view = false;
			viewState = false;
			nowTrans = false;
			//スケール戻し用
			if (rectTransformTarget != null) {
				_baseScale = rectTransformTarget.localScale;
			}
			SetBoolAlpha (false);
			// Starts at zero alpha and inactive, so nothing shows until a transition in.
			dialogBase.SetActive (false);
		}


		void Start() {
			//MASKFADE以外のViewはMaskを表示しない
			if (uiFadeMaskC != null && inTransParam.type != UIViewTransParams.TransType.MASKFADE) {
				SetMaskEnable (false);
			}
			if (autoStartTrans) {
				viewState = true;
                //他のオブジェクトの参照が揃ってから開始するため、Awakeではなくここで行う
				TransStart (viewState);
			}
		}


		void Update() {

			//トランジション中での処理
			if (nowTrans) {
				if (unscaledTime) {
					if (Time.unscaledTime < _fEndTime) {
						//現在の状態を受け取っている
						if (viewState) {
							setNowTransition (inTransParam);
						} else {
							setNowTransition (outTransParam);
						}
					} else {
						TransEnd (viewState);
					}
					//ここまで
				} else {
					if (Time.time < _fEndTime) {
						//現在の状態を受け取っている
						if (viewState) {
							setNowTransition (inTransParam);
						} else {
							setNowTransition (outTransParam);
						}
					} else {
						TransEnd (viewState);
					}
						//ここまで
				}

			}
			//トランジション指定が入っており、トランジションしていなければ
			else if (viewState != _prevViewState){
                //動作開始-状態切り替え表示の始めを行う
				TransStart (viewState);
			}

		}

		//遷移の始動を行う
		public void TransStart(bool tState){
			// With transInTrans set, a call in mid-transition restarts from the new state's start
			// values with a new end time; otherwise the call is only logged.
			if (transInTrans ||! nowTrans) {
				viewState = tState;
				_prevViewState = viewState;
				if (buttonOffIsTrans) {
					ChangeButtonEnable (false);
				}

				//inTransのみで、viewが変更される
				if (tState) {
					// view turns true as soon as showing starts but turns false only in TransEnd,
					// so it stays true for the whole of a hide.
					view = true;
				}
				UIViewTransParams tp;
				if (tState) {
					tp = inTransParam;
				} else {
					tp = outTransParam;
				}
				//当てはめたトランスの初動を制御する
				switch (tp.type) {
				// NONE applies the final state at once and leaves nowTrans false, so TransEnd and
				// onTransEnd are not reached for it.
				case UIViewTransParams.TransType.NONE:
					SetMaskEnable (false);
					SetBoolAlpha (tState);
					dialogBase.SetActive (tState);
					break;

				case UIViewTransParams.TransType.FADE:
					SetMaskEnable (false);
					SetTransTime (tp.time);
					// FADE starts from the opposite alpha, 0 when showing and 1 when hiding.
					SetBoolAlpha (!tState);
					dialogBase.SetActive (true);
					nowTrans = true;
					break;

				case UIViewTransParams.TransType.ZOOM:
					SetMaskEnable (false);
					SetTransTime (tp.time);
					// ZOOM keeps full alpha and animates only the scale.
					SetBoolAlpha (true);
					dialogBase.SetActive (true);
					nowTrans = true;
					break;

				case UIViewTransParams.TransType.ZOOMFADE:
					SetMaskEnable (false);
					SetTransTime (tp.time);
					SetBoolAlpha (!tState);
					dialogBase.SetActive (true);
					nowTrans = true;
					break;

				case UIViewTransParams.TransType.MASKFADE:
					// MASKFADE needs uiFadeMaskC assigned. The wipe starts at 0 when showing and 1
					// when hiding, and with outOfRevers set, a hide switches to the reverse
					// material.
					if (tState) {
						uiFadeMaskC.fadeVal = 0.0f;
					} else {
						uiFadeMaskC.fadeVal = 1.0f;
					}
					if (uiFadeMaskC.outOfRevers) {
						uiFadeMaskC.reverse = !tState;
						//方向に応じたMaterialに切り替える
						uiFadeMaskC.ReversChageMaterial ();
					}

					SetMaskEnable (true);
					uiFadeMaskC.MaskUpdate ();
					SetTransTime (tp.time);
					SetBoolAlpha (true);
					dialogBase.SetActive (true);
					nowTrans = true;
					break;
				}		
			}
			else {
				
				Debug.Log ("トランジション中の為スタート出来ませんでした");
			}
		}
	

		//遷移時間を設定
		private void SetTransTime(float tTime) {
			if (unscaledTime) {
				_fEndTime = Time.unscaledTime + tTime;
			} else {
				_fEndTime = Time.time + tTime;
			}
		}


		//遷移を終了した状態にする
		private void TransEnd(bool tState) {
			UIViewTransParams tp;
			if (tState) {
				tp = inTransParam;
			} else {
				tp = outTransParam;
			}
			switch (tp.type) {
			case UIViewTransParams.TransType.FADE:
				SetBoolAlpha (tState);
				dialogBase.SetActive (tState);
				break;

			case UIViewTransParams.TransType.ZOOM:
			case UIViewTransParams.TransType.ZOOMFADE:
				SetBoolAlpha (tState);
				// The last curve sample is taken before the end time, so the scale is snapped back
				// to the value saved in Awake.
				rectTransformTarget.localScale = _baseScale;
				dialogBase.SetActive (tState);
				break;
			case UIViewTransParams.TransType.MASKFADE:
				if (tState) {
					uiFadeMaskC.fadeVal = 1.0f;
				} else {
					uiFadeMaskC.fadeVal = 0.0f;
				}
				uiFadeMaskC.MaskUpdate ();
				// After showing, the mask is switched off so the dialog draws unmasked; after
				// hiding, it stays on.
				SetMaskEnable (!tState);
				dialogBase.SetActive (tState);
				break;
			}
			nowTrans = false;
			view = tState;
			//ボタンの抑止処理、ここまで
			if (buttonOffIsTrans) {
				ChangeButtonEnable (tState);
			}
			//イベント登録時デリゲートを呼ぶ
			if (onTransEnd != null) {
				// Fires after each animated transition with the state reached.
				onTransEnd (tState);
			}
		}

		/// <summary>
		/// CanvasGroupのアルファを表示/非表示に切り替える
		/// </summary>
		/// <param name="view">If set to <c>true</c> view.</param>
		private void SetBoolAlpha (bool view){
			if (view) {
				canvasGroup.alpha = 1.0f;
			} else {
				canvasGroup.alpha = 0.0f;
			}
		}

		/// <summary>
		/// アタッチしているMaskコンポーネントのpropertyを更新する
		/// </summary>
		/// <param name="view">If set to <c>true</c> view.</param>
		private void SetMaskEnable (bool view) {
			if (uiFadeMaskC != null) {
				uiFadeMaskC.image.enabled = view;
				uiFadeMaskC.mask.enabled  = view;
			}
		}


		//遷移の途中状態を描画
		//変化動作の部分は一まとめにできるが、動作後状態が変わると意味が無いので、場合分けして行う
		private void setNowTransition (UIViewTransParams _tp) { 
			float diff;
			if (unscaledTime) {
				// Progress is elapsed time over duration, from 0 to 1: with time 1.0, end 5.0 and
				// now 4.25, progress is 0.75 and the curve is sampled there. A hide uses the curve
				// value as it is, so FADE goes from 1 to 0 only with a falling OUT curve.
				diff =  _tp.tranceCurve.Evaluate ((_tp.time - (_fEndTime - Time.unscaledTime)) / _tp.time);
			}
			else {
				diff =  _tp.tranceCurve.Evaluate ((_tp.time - (_fEndTime - Time.time)) / _tp.time);
			}
			switch (_tp.type) {
			case UIViewTransParams.TransType.FADE:
				canvasGroup.alpha = diff;
				break;

			case UIViewTransParams.TransType.ZOOM:
				// Maps the curve value from zoomSise up to 1: with zoomSise 0.75 and a value of
				// 0.5, the scale is 0.875 times the base.
				rectTransformTarget.localScale = _baseScale * (((1.0f - _tp.zoomSise) * diff) + _tp.zoomSise);
				break;

			case UIViewTransParams.TransType.ZOOMFADE:
				rectTransformTarget.localScale = _baseScale * (((1.0f - _tp.zoomSise) * diff) + _tp.zoomSise);
				canvasGroup.alpha = diff;
				break;
			case UIViewTransParams.TransType.MASKFADE:
				uiFadeMaskC.fadeVal = diff;
				uiFadeMaskC.MaskUpdate ();
				break;

			default:
				break;
			}
		}
			
		/// <summary>
		/// Uiボタン参照に対して、Interactableを一括変更
		/// </summary>
		/// <param name="enable">If set to <c>true</c> enable.</param>
		private void ChangeButtonEnable (bool enable ){
			// A null or empty button array is only logged.
			if (targetButtons != null && targetButtons.Length > 0) {
				for (int i = 0; i < targetButtons.Length; i++) {
					targetButtons [i].interactable = enable;
				}

			} else {
				Debug.Log ("抑止対象のボタン参照がありません");
			}
		}

		//遷移完了時にコールされるイベント
		public Action<bool> onTransEnd;

	}
}
