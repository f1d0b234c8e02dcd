// The Lobby scene: UILobbyManager and LobbyStateManager with the main lobby (level, exp gauge, hearts,
// the characters, the start button), the character, ranking and record screens, the option and
// no-life dialogs, and the tutorial shown before the first round.
using System;
using Lobby;
using UnityEngine;
using UnityEngine.UI;

namespace Player.Scenes
{
	static class LobbyScene
	{
		public const string Name = "Lobby";
		// COLOR_TYPE 6 to 13, the order of LobbyStateManager's slots.
		static readonly string[] slotCharas = { "Rei", "Yuki", "Riyo", "Kazaha", "Saki", "Mohei", "Nobusige", "Kurenai" };
		// The player level at which MainControl gives each slot's character.
		static readonly int[] slotGetLevels = { 1, 2, 5, 20, 60, 10, 40, 80 };

		public static void Build()
		{
			GameObject lobby = new GameObject("Lobby");
			UILobbyManager manager = lobby.AddComponent<UILobbyManager>();
			LobbyStateManager state = lobby.AddComponent<LobbyStateManager>();
			Kit.Set(manager, "sceneAL", lobby.AddComponent<AudioListener>());
			Kit.Set(manager, "lobbyStateManager", state);
			state.charaGetLv = slotGetLevels;
			Kit.Set(manager, "objEventSystem", Kit.EventSystem());

			GameObject body;
			// Main lobby
			UIViewController main = Kit.View("LobbyMain", lobby, out body);
			manager.objLobbyMain = main.gameObject;
			state.uiLvNum = Level(body);
			UILevelGauge gauge = Kit.Obj("ExpGauge", body).AddComponent<UILevelGauge>();
			gauge.imgGauge = Kit.Gauge("Exp", gauge.gameObject);
			state.uiLevelGauge = gauge;
			state.uiHart = Hart(body);
			UISelectCharaView select = main.gameObject.AddComponent<UISelectCharaView>();
			select.objCharaImage = new GameObject[slotCharas.Length];
			GameObject charas = Kit.Obj("Characters", body);
			for (int i = 0; i < slotCharas.Length; i++) select.objCharaImage[i] = Kit.Image(slotCharas[i], charas, Kit.Sprite(slotCharas[i].ToLower())).gameObject;
			select.getList = new bool[slotCharas.Length];
			state.uiSelectChara = select;
			Kit.Button("StartButton", body, state.hartSubChack);
			Kit.Button("CharacterButton", body, manager.GoToCharacter);
			Kit.Button("RankingButton", body, manager.GoToRanking);
			Kit.Button("RecordButton", body, manager.GoToRecord);
			Kit.Button("OptionButton", body, manager.OpenDialogOption);

			// Characters
			UIViewController character = Kit.View("Character", lobby, out body);
			manager.objCharacter = character.gameObject;
			UICharacterView characterView = character.gameObject.AddComponent<UICharacterView>();
			characterView.textPlayerLv = Kit.Text("PlayerLevel", body);
			characterView.textNextLv = Kit.Text("NextGetLevel", body);
			characterView.textRequireLv = Kit.Text("LevelsToNext", body);
			characterView.textIchiVoiceUnlock = Kit.Text("IchiroutaVoices", body);
			characterView.characters = new CharaViewParams[slotCharas.Length];
			for (int i = 0; i < slotCharas.Length; i++)
			{
				GameObject slot = Kit.Obj(slotCharas[i], body);
				CharaViewParams p = new CharaViewParams();
				p.objCharacterOn = Kit.Obj("Got", slot);
				p.objCharacterOff = Kit.Image("Locked", slot, Kit.Sprite("locked")).gameObject;
				p.textLv = Kit.Text("Level", p.objCharacterOn);
				p.textVoice = Kit.Text("Voices", p.objCharacterOn);
				characterView.characters[i] = p;
			}
			characterView.getList = new bool[slotCharas.Length];
			state.uiCharacterView = characterView;
			Kit.Button("CharacterBack", body, manager.GoToLobbyMain);

			// Ranking
			UIViewController ranking = Kit.View("Ranking", lobby, out body);
			manager.objRanking = ranking.gameObject;
			UIRankingView rankingView = ranking.gameObject.AddComponent<UIRankingView>();
			rankingView.textWholeRank = Kit.Text("WholeRank", body);
			rankingView.textWholeHiScore = Kit.Text("WholeHighScore", body);
			rankingView.textWeekRank = Kit.Text("WeekRank", body);
			rankingView.textWeekHiScore = Kit.Text("WeekHighScore", body);
			state.uiRankingView = rankingView;
			Kit.Button("LeaderboardButton", body, manager.ShowFsLeaderbord);
			Kit.Button("RankingBack", body, manager.GoToLobbyMain);

			// Record
			UIViewController record = Kit.View("Record", lobby, out body);
			manager.objRecord = record.gameObject;
			UIRecordView recordView = record.gameObject.AddComponent<UIRecordView>();
			recordView.textPlayerLv = Kit.Text("PlayerLevel", body);
			recordView.textWholeHiScore = Kit.Text("HighScore", body);
			recordView.textWeekHiScore = Kit.Text("WeekHighScore", body);
			recordView.textMaxChain = Kit.Text("MaxChain", body);
			recordView.textPlayCount = Kit.Text("PlayCount", body);
			state.uiRecordView = recordView;
			Kit.Button("RecordBack", body, manager.GoToLobbyMain);

			// Option dialog
			UIViewController option = Kit.View("Option", lobby, out body);
			manager.objDialogOption = option.gameObject;
			UIOptionView optionView = option.gameObject.AddComponent<UIOptionView>();
			optionView.sliderBGM = Kit.Slider("BGMVolume", body);
			optionView.sliderSE = Kit.Slider("SEVolume", body);
			optionView.sliderVoice = Kit.Slider("VoiceVolume", body);
			state.uiOptionView = optionView;
			Kit.Button("OptionClose", body, optionView.DialogClose);

			// No-life dialog
			UIViewController noLife = Kit.View("NoLife", lobby, out body);
			manager.objDialogNoLife = noLife.gameObject;
			UINoLifeLobbyDialog noLifeDialog = noLife.gameObject.AddComponent<UINoLifeLobbyDialog>();
			noLifeDialog.btnClose = Kit.Button("NoLifeClose", body, noLifeDialog.DialogClose);
			noLifeDialog.btnPlayMovie = Kit.Button("NoLifeMovie", body, noLifeDialog.DialogPlayMovie);

			// Tutorial: two page views, and the inactive UITutorial with its input
			GameObject pageA, pageB;
			UIViewController viewA = Kit.View("TutorialA", lobby, out pageA);
			UIViewController viewB = Kit.View("TutorialB", lobby, out pageB);
			GameObject tutorialObj = Kit.Obj("Tutorial", lobby, false);
			UITutorial tutorial = tutorialObj.AddComponent<UITutorial>();
			Kit.Set(tutorial, "objTutorialA", viewA.gameObject);
			Kit.Set(tutorial, "objTutorialB", viewB.gameObject);
			Kit.Set(tutorial, "imgTutorialA", Kit.Image("Page", pageA));
			Kit.Set(tutorial, "imgTutorialB", Kit.Image("Page", pageB));
			GameObject input = Kit.Obj("TutorialInput", tutorialObj);
			Kit.Set(tutorial, "objInputUI", input);
			Kit.Set(tutorial, "btnNext", Kit.Button("TutorialNext", input, null));
			Kit.Set(tutorial, "btnSkip", Kit.Button("TutorialSkip", input, null));
			Kit.Set(tutorial, "textNowPage", Kit.Text("NowPage", input));
			Kit.Set(tutorial, "textTotalPage", Kit.Text("TotalPages", input));
			Kit.Set(tutorial, "objNextRight", Kit.Obj("NextRight", input));
			Kit.Set(tutorial, "objNextLeft", Kit.Obj("NextLeft", input));
			Kit.Set(tutorial, "sprites", Kit.Sprites("tutorial", 24));
			manager.objTutorial = tutorialObj;
		}

		/// <summary>The player level in number sprites (UISpriteNum).</summary>
		public static UISpriteNum Level(GameObject parent)
		{
			GameObject holder;
			GameObject[] digits = Array.ConvertAll(Kit.Digits("Level", parent, 3, out holder), i => i.gameObject);
			UISpriteNum level = holder.AddComponent<UISpriteNum>();
			level.arrNums = digits;
			level.numSprites = Kit.DigitSprites();
			return level;
		}

		/// <summary>The hearts: five images, the "xN" count above five, the time to the next heart, the effects.</summary>
		public static UIHartView Hart(GameObject parent)
		{
			UIHartView hart = Kit.Obj("Hart", parent).AddComponent<UIHartView>();
			GameObject images = Kit.Obj("Hearts", hart.gameObject);
			hart.objImgHarts = new GameObject[5];
			for (int i = 0; i < 5; i++) hart.objImgHarts[i] = Kit.Image("Heart" + (i + 1), images).gameObject;
			hart.hartSpriteOn = Kit.Sprite("♥");
			hart.hartSpriteOff = Kit.Sprite("♡");
			hart.textHartAddCount = Kit.Text("HeartsOverFive", hart.gameObject);
			hart.objHartAddCount = hart.textHartAddCount.gameObject;
			hart.objHartAddCount.SetActive(false);
			hart.textHartTimeDiff = Kit.Text("NextHeartIn", hart.gameObject);
			hart.objHartTimeDiff = hart.textHartTimeDiff.gameObject;
			hart.objHartTimeDiff.SetActive(false);
			hart.objAddEffect = new GameObject[6];
			hart.objSubEffect = new GameObject[6];
			GameObject effects = Kit.Obj("Effects", hart.gameObject);
			for (int i = 0; i < 6; i++)
			{
				hart.objAddEffect[i] = Kit.Obj("Add" + (i + 1), effects, false);
				hart.objSubEffect[i] = Kit.Obj("Sub" + (i + 1), effects, false);
			}
			return hart;
		}
	}
}
