/*
 * Plays and stops the game's announcement effects; each effect is a child object turned on to play
 * and off to stop. PlayEffectAnimEvent starts an effect by key, restarting the one-shot effects by
 * turning them off then on and passing a number to the digit effects. Init routes the
 * animation-end events of six effects to AnimationEventEndRecv, which hides the effect and calls
 * the matching endEffect_ callback with the event name. StopEffect hides an effect by its
 * end-event name. get() finds the single instance on the GameCanvas object and caches it.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameMessageControl : MonoBehaviour
{
    //--------------------------------------------------------------
    // Serialize Field  
    //--------------------------------------------------------------
    public MainControl main_control;

    public GameObject objEffect_GameStart;
    public GameObject objEffect_LastBonus;
    public GameObject objEffect_FiverTime;

    public GameObject objEffect_ChainUpdate;
    public GameObject objEffect_ScoreUpdate;
    public GameObject objEffect_GameEnd;

    public GameObject objEffect_ChainIngame;
    public GameObject objEffect_TimeAdd;
    public GameObject objEffect_GameTimeUp;
    public GameObject objEffect_FiverTimeCountDown;

    //--------------------------------------------------------------  
    // Private member  
    //--------------------------------------------------------------  
    protected static GameMessageControl instance = null;

    //--------------------------------------------------------------
    // Public member  
    //--------------------------------------------------------------
    public System.Action<string>    endEffect_GameStart = null;
    /// <summary>
    /// endEffect_ChainUpdate, _ScoreUpdate, _ChainIngame and _TimeAdd are called from
    /// AnimationEventEndRecv, but Init hooks no AnimEventEnd for those four effects.
    /// </summary>
    public System.Action<string>    endEffect_LastBonus = null;
    public System.Action<string>    endEffect_FiverTime = null;
    public System.Action<string>    endEffect_ChainUpdate = null;
    public System.Action<string>    endEffect_ScoreUpdate = null;
    public System.Action<string>    endEffect_GameEnd = null;
    public System.Action<string>    endEffect_ChainIngame = null;
    public System.Action<string>    endEffect_TimeAdd = null;
    public System.Action<string>    endEffect_GameTimeUp = null;
    public System.Action<string>    endEffect_FiverTimeCountDown = null;

    //--------------------------------------------------------------  
    // Event  
    //--------------------------------------------------------------  
    public void Init(MainControl _control)
    {
        // Must run before any effect plays so the six end events below reach
        // AnimationEventEndRecv. The assignment replaces any receiver already set on those
        // AnimEventEnd components.
        this.main_control = _control;

        // 告知系アニメーション終了イベント
        this.objEffect_GameStart.GetComponentInChildren<AnimEventEnd>().funcAnimEventEndRecv = AnimationEventEndRecv;
        this.objEffect_LastBonus.GetComponentInChildren<AnimEventEnd>().funcAnimEventEndRecv = AnimationEventEndRecv;
        this.objEffect_FiverTime.GetComponentInChildren<AnimEventEnd>().funcAnimEventEndRecv = AnimationEventEndRecv;        
        this.objEffect_GameEnd.GetComponentInChildren<AnimEventEnd>().funcAnimEventEndRecv = AnimationEventEndRecv;
        this.objEffect_GameTimeUp.GetComponentInChildren<AnimEventEnd>().funcAnimEventEndRecv = AnimationEventEndRecv;
        this.objEffect_FiverTimeCountDown.GetComponentInChildren<AnimEventEnd>().funcAnimEventEndRecv = AnimationEventEndRecv;
    }

    /// <summary>
    /// value is used only by the ChainUpdate, ChainIngame and TimeAdd keys; its default of -1 is
    /// drawn as 0 by DigitControl. An unknown key does nothing.
    /// </summary>
    public void PlayEffectAnimEvent(string strFrom, int value = -1)
    {
        if (strFrom == "GameStart")
        {
            // Deactivating first means the following SetActive(true) re-enables the object even
            // when it is already showing; SetActive(true) alone on an active object does nothing.
            objEffect_GameStart.SetActive(false);
            objEffect_GameStart.SetActive(true);
        }
        else if (strFrom == "LastBonus")
        {
            objEffect_LastBonus.SetActive(false);
            objEffect_LastBonus.SetActive(true);
        }
        else if (strFrom == "FiverTime")
        {
            objEffect_FiverTime.SetActive(false);
            objEffect_FiverTime.SetActive(true);
        }
        else if (strFrom == "ChainUpdate")
        {            
            // Not toggled off first, so if the effect is already active only its digits change.
            objEffect_ChainUpdate.SetActive(true);
            objEffect_ChainUpdate.GetComponent<DigitControl>().SetValue(value);
        }
        else if (strFrom == "ScoreUpdate")
        {
            objEffect_ScoreUpdate.SetActive(true);            
        }
        else if (strFrom == "GameEnd")
        {
            objEffect_GameEnd.SetActive(false);
            objEffect_GameEnd.SetActive(true);
        }
        else if (strFrom == "ChainIngame")
        {

            objEffect_ChainIngame.SetActive(true);
            objEffect_ChainIngame.GetComponent<DigitControl>().SetValue(value);
        }
        else if (strFrom == "TimeAdd")
        {
            objEffect_TimeAdd.SetActive(true);
            objEffect_TimeAdd.GetComponent<DigitControl>().SetValue(value);
        }
        else if (strFrom == "TimeOver")
        {
            // The key TimeOver starts the GameTimeUp effect, whose stop and end names use
            // GameTimeUp.
            objEffect_GameTimeUp.SetActive(false);
            objEffect_GameTimeUp.SetActive(true);
        }
        else if (strFrom == "FiverTimeCountDown")
        {
            objEffect_FiverTimeCountDown.SetActive(false);
            objEffect_FiverTimeCountDown.SetActive(true);
        }
    }

    public void StopEffect(string strFrom)
    {        
        // Keys here are end-event names with the endgamemsg_ prefix, not the keys
        // PlayEffectAnimEvent takes. Stopping hides the effect without calling its endEffect_
        // callback.
        if (strFrom == "endgamemsg_GameStart")
        {
            objEffect_GameStart.SetActive(false);
        }
        else if (strFrom == "endgamemsg_LastBonus")
        {
            objEffect_LastBonus.SetActive(false);
        }
        else if (strFrom == "endgamemsg_FiverTime")
        {
            objEffect_FiverTime.SetActive(false);
        }
        else if (strFrom == "endgamemsg_ChainUpdate")
        {
            objEffect_ChainUpdate.SetActive(false);
        }
        else if (strFrom == "endgamemsg_ScoreUpdate")
        {
            objEffect_ScoreUpdate.SetActive(false);
        }
        else if (strFrom == "endgamemsg_GameEnd")
        {
            objEffect_GameEnd.SetActive(false);
        }
        else if (strFrom == "endgamemsg_ChainIngame")
        {
            objEffect_ChainIngame.SetActive(false);
        }
        else if (strFrom == "endgamemsg_TimeAdd")
        {
            objEffect_TimeAdd.SetActive(false);
        }
        else if (strFrom == "endgamemsg_GameTimeUp")
        {
            objEffect_GameTimeUp.SetActive(false);
        }
        else if (strFrom == "endgamemsg_FiverTimeCountDown")
        {
            objEffect_FiverTimeCountDown.SetActive(false);
        }
    }

    /// <summary>
    /// Receives the string from an AnimEventEnd animation event. Each endgamemsg_ name hides its
    /// effect first and then calls its callback, so a callback that replays the same effect is not
    /// undone by the hide.
    /// </summary>
    private void AnimationEventEndRecv(string strFrom)
    {
        Debug.Log("アニメーションイベント受信:" + strFrom);

        // Names not listed here and not StartVoice are logged above and otherwise ignored.
        if(strFrom == "endgamemsg_GameStart")
        {
            Debug.Log("strFrom:" + strFrom);
            objEffect_GameStart.SetActive(false);

            // The callback gets the same end-event name, so one handler can serve several effects.
            if (endEffect_GameStart != null) endEffect_GameStart(strFrom);
        }
        else if (strFrom == "endgamemsg_LastBonus")
        {
            Debug.Log("strFrom:" + strFrom);
            objEffect_LastBonus.SetActive(false);

            if (endEffect_LastBonus != null) endEffect_LastBonus(strFrom);
        }
        else if (strFrom == "endgamemsg_FiverTime")
        {
            Debug.Log("strFrom:" + strFrom);
            objEffect_FiverTime.SetActive(false);

            if (endEffect_FiverTime != null) endEffect_FiverTime(strFrom);
        }
        else if (strFrom == "endgamemsg_ChainUpdate")
        {
            Debug.Log("strFrom:" + strFrom);
            objEffect_ChainUpdate.SetActive(false);

            if (endEffect_ChainUpdate != null) endEffect_ChainUpdate(strFrom);
        }
        else if (strFrom == "endgamemsg_ScoreUpdate")
        {
            Debug.Log("strFrom:" + strFrom);
            objEffect_ScoreUpdate.SetActive(false);

            if (endEffect_ScoreUpdate != null) endEffect_ScoreUpdate(strFrom);
        }
        else if (strFrom == "endgamemsg_GameEnd")
        {
            Debug.Log("strFrom:" + strFrom);
            objEffect_GameEnd.SetActive(false);

            if (endEffect_GameEnd != null) endEffect_GameEnd(strFrom);
        }
        else if (strFrom == "endgamemsg_ChainIngame")
        {
            Debug.Log("strFrom:" + strFrom);
            objEffect_ChainIngame.SetActive(false);

            if (endEffect_ChainIngame != null) endEffect_ChainIngame(strFrom);
        }
        else if (strFrom == "endgamemsg_TimeAdd")
        {
            Debug.Log("strFrom:" + strFrom);
            objEffect_TimeAdd.SetActive(false);

            if (endEffect_TimeAdd != null) endEffect_TimeAdd(strFrom);
        }
        else if (strFrom == "endgamemsg_GameTimeUp")
        {
            Debug.Log("strFrom:" + strFrom);
            objEffect_GameTimeUp.SetActive(false);

            if (endEffect_GameTimeUp != null) endEffect_GameTimeUp(strFrom);
        }
        else if (strFrom == "endgamemsg_FiverTimeCountDown")
        {
            Debug.Log("strFrom:" + strFrom);
            objEffect_FiverTimeCountDown.SetActive(false);

            if (endEffect_FiverTimeCountDown != null) endEffect_FiverTimeCountDown(strFrom);
        }

        // ゲーム開始時のかけ声再生
        else if (strFrom == "StartVoice")
        {
            // キャラクタークラスから応援キャラクターを取得
            SoundManager.instance.PlayStartVoice((Block.COLOR_TYPE)CharactorControl.get().CheerChara);
        }
    }

    /// <summary>GameMessageControl クラスの唯一のインスタンスを取得します。</summary>
    public static GameMessageControl get()
    {
        // Looks up GameCanvas only while nothing is cached. If the object is missing or has no
        // GameMessageControl, null is returned and the next call searches again.
        if (instance == null)
        {
            GameObject objgmsgctrl = GameObject.Find("GameCanvas");
            if (objgmsgctrl != null)
            {
                // A destroyed component compares equal to null in Unity, so a cached instance from
                // an unloaded scene leads to a fresh search.
                instance = objgmsgctrl.GetComponent<GameMessageControl>();
            }
            else
            {
                Debug.LogError("Can't find game object \"GameMessageControl\".");
            }
        }

        return instance;
    }
}
