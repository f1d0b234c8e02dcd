// The Main scene (a round): the camera, mainObject (MainControl with TimerControl, PlayerControl,
// CharactorControl, CutinControl, GUIControl, ScoreControl, BlockControl and the vanish effects), the
// block prefab, the game messages (GameMessageControl), the cut-ins, and the game UI (UIGameManager)
// with its counters and dialogs. Cut-ins, messages and the "+N" effects end by their animation's event.
using System;
using Lobby;
using UnityEngine;
using UnityEngine.UI;

namespace Player.Scenes
{
	static class MainScene
	{
		public const string Name = "Main";
		// The order of UICharaImages.CharaName, which the dialogs index.
		static readonly string[] charaNames = { "ichirouta", "rei", "yuki", "riyo", "kazaha", "saki", "mohei", "nobusige", "kurenai" };
		static GameObject blockPrefab, destroyEffect, crossEffect, damageEffect, timeAddEffect, chainEffect;

		public static void Build()
		{
			MakePrefabs();
			GameObject cameraObj = new GameObject("MainCamera");
			cameraObj.tag = "MainCamera";
			cameraObj.AddComponent<Camera>();
			cameraObj.transform.position = new Vector3(0f, 0f, -10f);
			Kit.EventSystem();
			GameObject work = new GameObject("Work");

			GameObject main = new GameObject("mainObject");
			MainControl control = main.AddComponent<MainControl>();
			TimerControl timer = main.AddComponent<TimerControl>();
			PlayerControl player = main.AddComponent<PlayerControl>();
			CharactorControl chara = main.AddComponent<CharactorControl>();
			CutinControl cutin = main.AddComponent<CutinControl>();
			main.AddComponent<GUIControl>();
			ScoreControl score = main.AddComponent<ScoreControl>();
			BlockControl blocks = main.AddComponent<BlockControl>();
			VanishEffectControl vanish = main.AddComponent<VanishEffectControl>();
			// What the pause dialog stops (MainControl.Pause calls Pauser.Pause): the round's scripts, which then take no taps.
			main.AddComponent<Pauser>();
			control.block_control = blocks;
			control.objWork = work;
			control.cutin_control = cutin;
			control.score_control = score;
			control.objEffect_TimeAdd = timeAddEffect;
			control.objEffect_ChainIngame = chainEffect;
			Kit.Set(control, "objMainCamera", cameraObj);
			chara.main_control = control;
			timer.control = control;
			blocks.BlockPrefab = blockPrefab;
			for (int i = 0; i < 20; i++) Kit.Set(blocks, "masuSprite" + i, Kit.Sprite("masu" + i));
			blocks.vanish_fx_control = vanish;
			vanish.eff_destroy = destroyEffect;
			vanish.eff_cross = crossEffect;
			vanish.eff_damage = damageEffect;

			// Game messages: each plays its animation when shown and ends with its event.
			GameObject canvas = new GameObject("GameCanvas");
			GameMessageControl messages = canvas.AddComponent<GameMessageControl>();
			control.gamemsg_control = messages;
			control.objGameMsgParent = Kit.Obj("GameMessages", canvas);
			messages.objEffect_GameStart = Message("GameStart", canvas, 2f);
			messages.objEffect_GameTimeUp = Message("GameTimeUp", canvas, 1.5f);
			messages.objEffect_GameEnd = Message("GameEnd", canvas, 1.5f);
			messages.objEffect_FiverTime = Message("FiverTime", canvas, 1.5f);
			messages.objEffect_FiverTimeCountDown = Message("FiverTimeCountDown", canvas, 4f);
			messages.objEffect_LastBonus = Message("LastBonus", canvas, 1.5f);

			GameObject cutins = new GameObject("Cutins");
			cutin.objCutin_101 = Cutin("Cutin_101_01_ichirouta", cutins);
			cutin.objCutin_102 = Cutin("Cutin_102_01_rei", cutins);
			cutin.objCutin_103 = Cutin("Cutin_103_01_yuki", cutins);
			cutin.objCutin_104 = Cutin("Cutin_104_01_riyo", cutins);
			cutin.objCutin_105 = Cutin("Cutin_105_01_kazaha", cutins);
			cutin.objCutin_106 = Cutin("Cutin_106_01_saki", cutins);
			cutin.objCutin_121 = Cutin("Cutin_121_01_mohei", cutins);
			cutin.objCutin_122 = Cutin("Cutin_122_01_nobusige", cutins);
			cutin.objCutin_123 = Cutin("Cutin_123_01_kurenai", cutins);
			cutin.objUzumaki = Kit.Image("Uzumaki", cutins, Kit.Sprite("uzumaki"), false).gameObject;

			GameObject ui = Kit.Obj("GameUI", null);
			UIGameManager uiManager = ui.AddComponent<UIGameManager>();
			Kit.Set(control, "UIManager", uiManager);
			Counters(control, timer, player, ui);
			Kit.Set(control, "pauseButton", Kit.Button("PauseButton", ui, null));
			GameObject debug = Kit.Obj("DebugGUI", ui);
			control.objDebugGUI = debug;
			Kit.Set(control, "restartButton", Kit.Button("RestartButton", debug, null));
			Kit.Set(control, "shuffleButton", Kit.Button("ShuffleButton", debug, null));
			Kit.Set(control, "skillButton", Kit.Button("SkillButton", debug, null, "技無し"));
			Kit.Set(control, "startButton", Kit.Button("TimerStartButton", debug, null));
			Kit.Set(control, "stopButton", Kit.Button("TimerStopButton", debug, null));
			Kit.Set(control, "addTimeButton", Kit.Button("AddTimeButton", debug, null));
			Kit.Set(control, "subTimeButton", Kit.Button("SubTimeButton", debug, null));
			Kit.Set(control, "initButtonDebug", Kit.Button("ClearDataButton", debug, null));
			Kit.Set(control, "endButton", Kit.Button("EndButton", debug, null));
			Kit.Set(control, "cutinButton", Kit.Button("CutinButton", debug, null, "Cutin無効"));
			Kit.Set(control, "addPLButton", Kit.Button("AddLevelButton", debug, null));
			Kit.Set(control, "subPLButton", Kit.Button("SubLevelButton", debug, null));
			Dialogs(uiManager, ui);
		}

		/// <summary>The round's counters: blocks, deletes, chains, state, time, fever gauge, level, blocks above the line.</summary>
		static void Counters(MainControl control, TimerControl timer, PlayerControl player, GameObject ui)
		{
			GameObject info = Kit.Obj("Info", ui);
			Kit.Set(control, "totalBlockNumText", Kit.Text("Blocks", info));
			Kit.Set(control, "deleteNumText", Kit.Text("Deleted", info));
			Kit.Set(control, "maxDeleteNumText", Kit.Text("MaxDeleted", info));
			Kit.Set(control, "chainNumText", Kit.Text("Chain", info));
			Kit.Set(control, "maxChainNumText", Kit.Text("MaxChain", info));
			Kit.Set(control, "stateText", Kit.Text("State", info));
			Kit.Set(timer, "CountDownText", Kit.Text("TimeLimit", info));

			GameObject holder;
			Sprite[] digits = Kit.DigitSprites();
			timer.numSprites = digits;
			timer.drawZero = true;
			timer.uiImageScoreDigits = Kit.Digits("Time", ui, 3, out holder);
			timer.objOn = holder;
			timer.uiCircle = Kit.Gauge("TimeCircle", holder);
			timer.uiImageScoreDigitsOff = Kit.Digits("TimeStopped", ui, 3, out holder);
			timer.objOff = holder;
			timer.uiCircleOff = Kit.Gauge("TimeCircle", holder);
			timer.uiFiverGauge = Kit.Gauge("FiverGauge", ui);
			timer.objOnFiver = Kit.Obj("FiverGaugeFull", ui);
			timer.uiImageCheerChara = Kit.Image("CheerChara", ui);
			timer.CheerCharaSprites = CharaSprites();
			timer.objTimeUpPrev = Kit.Obj("TimeAlmostUp", ui);

			Image[] level = Kit.Digits("PlayerLevel", ui, 3, out holder);
			player.drawZero = true;
			player.uiPlayerLevel = holder;
			player.uiImageDigit0 = level[0];
			player.uiImageScoreDigits = level;
			player.numSprites = digits;
			player.objDigit0 = level[0].gameObject;
			player.objDigit1 = level[1].gameObject;
			player.objDigit2 = level[2].gameObject;

			control.uiImageMasuDigits = Kit.Digits("BlocksOverLine", ui, 2, out holder);
			control.numMasuSprites = digits;
			control.objMasuDigit0 = control.uiImageMasuDigits[0].gameObject;
			control.objMasuDigit1 = control.uiImageMasuDigits[1].gameObject;
		}

		/// <summary>The dialogs, each a view whose root holds its Dialog script.</summary>
		static void Dialogs(UIGameManager ui, GameObject parent)
		{
			GameObject dialogs = Kit.Obj("Dialogs", parent);
			GameObject body;

			DialogPause pause = Dialog<DialogPause>("DialogPause", dialogs, out body, out ui.objPause);
			Kit.Set(pause, "btnCancel", Kit.Button("PauseClose", body, null));
			pause.slider_bgm = Kit.Slider("BGMVolume", body);
			pause.slider_se = Kit.Slider("SEVolume", body);
			pause.slider_volume = Kit.Slider("VoiceVolume", body);

			DialogMaxChain maxChain = Dialog<DialogMaxChain>("DialogMaxChain", dialogs, out body, out ui.objMaxChain);
			Kit.Set(maxChain, "btnOk", Kit.Button("MaxChainOk", body, null));
			Number("MaxChain", body);

			DialogVoiceGet voice = Dialog<DialogVoiceGet>("DialogVoiceGet", dialogs, out body, out ui.objVoiceGet);
			Kit.Set(voice, "btnOk", Kit.Button("VoiceGetOk", body, null));
			voice.uiImageChara = Kit.Image("Chara", body);
			voice.CharaSprites = CharaSprites();
			voice.txt_VoiceNo = Kit.Text("VoiceNo", body);
			voice.txt_VoiceCnt = Kit.Text("VoiceCount", body);

			DialogCharaLevelUp charaLevel = Dialog<DialogCharaLevelUp>("DialogCharaLevelUp", dialogs, out body, out ui.objCharaLvUp);
			Kit.Set(charaLevel, "btnOk", Kit.Button("CharaLevelUpOk", body, null));
			charaLevel.uiImageChara = Kit.Image("Chara", body);
			charaLevel.CharaSprites = CharaSprites();
			Number("CharaLevel", body);

			DialogCharaGet charaGet = Dialog<DialogCharaGet>("DialogCharaGet", dialogs, out body, out ui.objCharaGet);
			Kit.Set(charaGet, "btnOk", Kit.Button("CharaGetOk", body, null));
			charaGet.messageText = Kit.Text("Message", body);
			charaGet.uiImageChara = Kit.Image("Chara", body);
			charaGet.CharaSprites = CharaSprites();

			DialogPlayerLevelUp levelUp = Dialog<DialogPlayerLevelUp>("DialogPlayerLevelUp", dialogs, out body, out ui.objUserLvUp);
			Kit.Set(levelUp, "btnOk", Kit.Button("LevelUpOk", body, null));
			Number("PlayerLevel", body);

			DialogHighScore highScore = Dialog<DialogHighScore>("DialogHighScore", dialogs, out body, out ui.objHiScore);
			Kit.Set(highScore, "btnOk", Kit.Button("HighScoreOk", body, null));
			Score(body);

			DialogContinue cont = Dialog<DialogContinue>("DialogContinue", dialogs, out body, out ui.objContinueMove);
			Kit.Set(cont, "btnOk", Kit.Button("ContinueOk", body, null));
			Kit.Set(cont, "btnCancel", Kit.Button("ContinueCancel", body, null));
			cont.uiImageChara = Kit.Image("Chara", body);
			cont.CharaSprites = CharaSprites();

			DialogNoLife noLife = Dialog<DialogNoLife>("DialogNoLife", dialogs, out body, out ui.objNoLife);
			Kit.Set(noLife, "btnOk", Kit.Button("NoLifeOk", body, null));
			Kit.Set(noLife, "btnCancel", Kit.Button("NoLifeCancel", body, null));
			noLife.uiImageChara = Kit.Image("Chara", body);
			noLife.CharaSprites = CharaSprites();

			DialogResult result = Dialog<DialogResult>("DialogResult", dialogs, out body, out ui.objGameResult);
			Kit.Set(result, "btnOk", Kit.Button("ResultRetry", body, null));
			Kit.Set(result, "btnCancel", Kit.Button("ResultLobby", body, null));
			Score(body);
			result.txt_LevelBonusPerNum = Kit.Text("LevelBonusPercent", body);
			result.txt_LevelBonusScore = Kit.Text("LevelBonusScore", body);
			result.txt_PlayerLevel = Kit.Text("PlayerLevel", body);
			result.txt_GetExp = Kit.Text("GotExp", body);
			result.txt_HiScoreWeek = Kit.Text("WeekHighScore", body);
			result.txt_HiScore = Kit.Text("HighScore", body);
			LobbyScene.Level(body);
			UILevelGauge gauge = Kit.Obj("ExpGauge", body).AddComponent<UILevelGauge>();
			gauge.imgGauge = Kit.Gauge("Exp", gauge.gameObject);
			ui.uiHartView = LobbyScene.Hart(body);
		}

		static T Dialog<T>(string name, GameObject parent, out GameObject body, out GameObject root) where T : MonoBehaviour
		{
			UIViewController view = Kit.View(name, parent, out body);
			root = view.gameObject;
			T dialog = root.AddComponent<T>();
			Kit.Set(dialog, "uiViewC", view);
			return dialog;
		}

		/// <summary>A three-digit number (DialogDigitControl).</summary>
		static void Number(string name, GameObject parent)
		{
			GameObject holder;
			Image[] digits = Kit.Digits(name, parent, 3, out holder);
			DialogDigitControl number = holder.AddComponent<DialogDigitControl>();
			number.drawZero = true;
			number.uiImageScoreDigits = digits;
			number.numSprites = Kit.DigitSprites();
			number.objDigit0 = digits[0].gameObject;
			number.objDigit1 = digits[1].gameObject;
			number.objDigit2 = digits[2].gameObject;
		}

		/// <summary>An eight-digit score with thousands commas (DialogHighScoreDigitControl).</summary>
		static void Score(GameObject parent)
		{
			GameObject holder = Kit.Obj("Score", parent);
			DialogHighScoreDigitControl score = holder.AddComponent<DialogHighScoreDigitControl>();
			Image[] digits = new Image[8];
			Sprite comma = Kit.Sprite(",");
			for (int i = 7; i >= 0; i--)
			{
				if (i == 5) score.objComma2 = Kit.Image("Comma2", holder, comma).gameObject;
				if (i == 2) score.objComma1 = Kit.Image("Comma1", holder, comma).gameObject;
				digits[i] = Kit.Image("D" + i, holder);
			}
			score.uiImageScoreDigits = digits;
			score.numSprites = Kit.DigitSprites();
		}

		static Sprite[] CharaSprites()
		{
			return Array.ConvertAll(charaNames, Kit.Sprite);
		}

		/// <summary>A game message, shown at the scene's start as in the scene file; it hides itself at its end.</summary>
		static GameObject Message(string name, GameObject parent, float seconds)
		{
			GameObject go = Kit.Image(name, parent, Kit.Sprite(name)).gameObject;
			Kit.EndEvent(go, "endgamemsg_" + name, seconds);
			return go;
		}

		static GameObject Cutin(string name, GameObject parent)
		{
			GameObject go = Kit.Image(name, parent, Kit.Sprite(name), false).gameObject;
			Kit.EndEvent(go, "endcutin", 1f);
			return go;
		}

		/// <summary>The assets the scene's scripts instantiate: the block, the vanish effects and the "+N" numbers.</summary>
		static void MakePrefabs()
		{
			if (blockPrefab != null) return;
			blockPrefab = Engine.BuildPrefab(() =>
			{
				GameObject block = new GameObject("Block");
				block.AddComponent<SpriteRenderer>();
				block.AddComponent<Block>();
				block.AddComponent<BoxCollider2D>().size = new Vector2(1.2f, 1.2f);
				block.AddComponent<FadeEffect>();
				return block;
			});
			destroyEffect = Engine.BuildPrefab(() => Particles("DestroyEffect"));
			crossEffect = Engine.BuildPrefab(() => Particles("CrossEffect"));
			damageEffect = Engine.BuildPrefab(() => Particles("DamageEffect"));
			timeAddEffect = Engine.BuildPrefab(() => NumberEffect("TimeAdd", "endgamemsg_TimeAdd"));
			chainEffect = Engine.BuildPrefab(() => NumberEffect("ChainCount", "endgamemsg_ChainIngame"));
		}

		static GameObject Particles(string name)
		{
			GameObject effect = new GameObject(name);
			GameObject particles = new GameObject("Particles");
			particles.transform.SetParent(effect.transform, false);
			particles.AddComponent<ParticleSystem>();
			return effect;
		}

		static GameObject NumberEffect(string name, string endTag)
		{
			GameObject holder;
			Image[] digits = Kit.Digits(name, null, 2, out holder);
			DigitControl number = holder.AddComponent<DigitControl>();
			number.drawZero = true;
			number.uiImageDigits = digits;
			number.numSprites = Kit.DigitSprites();
			number.objDigit0 = digits[0].gameObject;
			number.objDigit1 = digits[1].gameObject;
			Kit.EndEvent(Kit.Obj("End", holder), endTag, 1f);
			return holder;
		}
	}
}
