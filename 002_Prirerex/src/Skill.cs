/*
 * Runs character-block skills on the block grid and reports each result back to MainControl.
 * execute plays a cutin and stores the skill as the cutin's end callback, so the effect runs only
 * when that callback fires. Each effect reads and writes block_control.blocks directly by
 * destroying, recoloring or rebuilding blocks, then calls a recv_* method on control and often
 * sets the next step (FALL or RENSA_CHECK). Enemy blocks (CHAR_901, CHAR_BLACK) lose hp instead of
 * vanishing at once, and add enemy score when their hp reaches zero. The cross skill is staged:
 * Skill_Cross marks blocks and resets delete_index, then each Skill_Cross_Wait call removes one
 * wave until none is left.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Skill : MonoBehaviour {
	public BlockControl block_control;
	public MainControl control;
	public CutinControl cutin_control;

	/// <summary>
	/// Chooses the skill by the trigger block's color and only assigns cutin_control.endCutin here;
	/// the closures capture block and existColorType and read block.place when the callback fires.
	/// A color not listed gets only the log line, with no cutin and no callback. CHAR_103 and
	/// CHAR_106 index existColorType directly, so callers must pass an array for those.
	/// </summary>
	public void execute(Block block, int[] existColorType = null)
	{
		string msg = string.Format("skill execute color_type:{0} STEP:{1}", block.GetColorType(), block.step);
		Debug.Log(msg);

		if (block.GetColorType() == Block.COLOR_TYPE.CHAR_101) {
			//・一郎太
			cutin_control.PlayCutin("Cutin_101_01_ichirouta");

			// endCutin is assigned with "=", so a later execute call before this cutin ends
			// replaces this skill rather than adding to it.
			cutin_control.endCutin = (strFrom) => 
			{
				Singleton<SoundManager>.instance.PlaySE("se001");
				// The trigger block is removed before the shuffle, so it is not collected into the
				// shuffled set.
				DeleteBlockOneForce(block.place.x, block.place.y);
				ShuffuleBlock();
			};
		} else if (block.GetColorType() == Block.COLOR_TYPE.CHAR_102) {
			//・レイ
			cutin_control.PlayCutin("Cutin_102_01_rei");

			cutin_control.endCutin = (strFrom) => 
			{
				Singleton<SoundManager>.instance.PlaySE("se002");
				// Passing SKILL_CROSS selects the diagonal branch of Skill_Cross.
				Skill_Cross(block.place.x, block.place.y, MainControl.STEP.SKILL_CROSS);
			};
		} else if (block.GetColorType() == Block.COLOR_TYPE.CHAR_103) {
			//・雪
			cutin_control.PlayCutin("Cutin_103_01_yuki");

			cutin_control.endCutin = (strFrom) => 
			{
				Singleton<SoundManager>.instance.PlaySE("se003");
				Skill_Plus_ChangeToSmallestColor(block.place.x, block.place.y, existColorType);
			};
		} else if (block.GetColorType() == Block.COLOR_TYPE.CHAR_104) {
			//・李佑
			cutin_control.PlayCutin("Cutin_104_01_riyo");

			cutin_control.endCutin = (strFrom) => 
			{
				Singleton<SoundManager>.instance.PlaySE("se004");
				RandomColorDelete(block.place.x, block.place.y, existColorType);
			};		
		} else if (block.GetColorType() == Block.COLOR_TYPE.CHAR_105) {
			//・楓葉
			cutin_control.PlayCutin("Cutin_105_01_kazaha");

			cutin_control.endCutin = (strFrom) => 
			{
				Singleton<SoundManager>.instance.PlaySE("se006");
				Slant(block.place.x, block.place.y);
			};
		} else if (block.GetColorType() == Block.COLOR_TYPE.CHAR_106) {
			//・咲
			cutin_control.PlayCutin("Cutin_106_01_saki");

			cutin_control.endCutin = (strFrom) => 
			{
				Singleton<SoundManager>.instance.PlaySE("se008");
				RandomColorChange(block.place.x, block.place.y, existColorType);
			};
		} else if (block.GetColorType() == Block.COLOR_TYPE.CHAR_121) {
			//・母兵
			cutin_control.PlayCutin("Cutin_121_01_mohei");

			cutin_control.endCutin = (strFrom) => 
			{
				Singleton<SoundManager>.instance.PlaySE("se005");
				Bom(block.place.x, block.place.y);
			};
		} else if (block.GetColorType() == Block.COLOR_TYPE.CHAR_122) {
			//・信武流
			cutin_control.PlayCutin("Cutin_122_01_nobusige");

			cutin_control.endCutin = (strFrom) => 
			{
				Singleton<SoundManager>.instance.PlaySE("se007");
				TimeBoost(block.place.x, block.place.y, 5);
			};
		} else if (block.GetColorType() == Block.COLOR_TYPE.CHAR_123) {
			//・紅
			cutin_control.PlayCutin("Cutin_123_01_kurenai");

			cutin_control.endCutin = (strFrom) => 
			{
				Singleton<SoundManager>.instance.PlaySE("se009");
				RandomColorBom(block.place.x, block.place.y);
			};
		}
	}

	/// <summary>
	/// Rebuilds the field in three passes: collect surviving blocks, recreate them at random cells,
	/// then stack each column downward. Blocks are recreated through CreateBlock from their color
	/// and hp rather than moved.
	/// </summary>
	public void ShuffuleBlock(BlockControl.MAKE_BLOCK_TYPE type = BlockControl.MAKE_BLOCK_TYPE.MAIN_FIELD) {
		List<Block> temp_blocks = new List<Block>();
		for (int i = 0; i < GameSetting.BLOCK_NUM_Y; i++) {
			for (int j = 0; j < GameSetting.BLOCK_NUM_X; j++) {
				if (block_control.blocks[j, i] != null) {
					// Each shuffle deals one point of damage to enemy blocks; one whose hp drops
					// to zero is scored and left out of temp_blocks, so it is not recreated.
					if (block_control.blocks[j, i].GetColorType() == Block.COLOR_TYPE.CHAR_901 || block_control.blocks[j, i].GetColorType() == Block.COLOR_TYPE.CHAR_BLACK) {
						block_control.blocks[j, i].hp--;
						block_control.vanish_fx_control.DamageEffect(block_control.blocks[j, i], control.objWork);
						if (block_control.blocks[j, i].hp > 0) {
							temp_blocks.Add(block_control.blocks[j, i]);
						}
						else
						{
							if(block_control.blocks[j, i].GetColorType() == Block.COLOR_TYPE.CHAR_901){
								Singleton<SoundManager>.instance.PlayEnemyDeathVoice();
								control.AddEnemyScore(0);//Block.SCORE_KIND.ENEMY
							} else {
								Singleton<SoundManager>.instance.PlaySE("se101");
								//スコア加算
								control.AddEnemyScore(1);//Block.SCORE_KIND.BOSS
							}
						}
					} else {
						temp_blocks.Add(block_control.blocks[j, i]);
					}
				}
			}
		}

		// Color and hp are read from the collected references after the field is cleared.
		block_control.ClearFieldBlock();
		int[] shuffle_array = Util.RandomShuffule(GameSetting.BLOCK_NUM_X * GameSetting.BLOCK_NUM_Y);

		int cnt = 0;
		foreach (Block block in temp_blocks) {
			// The shuffled value is a flat cell index split into column and row; with BLOCK_NUM_X
			// = 6, index 14 gives x = 2, y = 2.
			int x = shuffle_array[cnt] % GameSetting.BLOCK_NUM_X;
			int y = shuffle_array[cnt] / GameSetting.BLOCK_NUM_X;

			int color = (int)block.GetColorType();
			int hp = block.hp;
			block_control.blocks[x, y] = block_control.CreateBlock(x, y, color, hp);
			cnt++;
		}

		// 列内で一度シャッフルし
		List<Block>[] temp_blocks2 = new List<Block>[GameSetting.BLOCK_NUM_X];
		for (int i = 0; i < GameSetting.BLOCK_NUM_X; i++) {
			temp_blocks2[i] = new List<Block>();
		}
		// Scanning rows from 0 upward keeps each column's blocks in their row order; after the
		// second clear they are restacked from row 0, so a column holding blocks at rows 1 and 4
		// ends with them at rows 0 and 1.
		for (int i = 0; i < GameSetting.BLOCK_NUM_Y; i++) {
			for (int j = 0; j < GameSetting.BLOCK_NUM_X; j++) {
				if (block_control.blocks[j, i] != null) {
					temp_blocks2[j].Add(block_control.blocks[j, i]);
				}
			}
		}

		block_control.ClearFieldBlock();

		// 列内で一度シャッフルした後で下に積む
		for (int x = 0; x < GameSetting.BLOCK_NUM_X; x++) {
			int cnt_y = 0;
			foreach (Block block in temp_blocks2[x]) {
				int color = (int)block.GetColorType();
				int hp = block.hp;
				block_control.blocks[x, cnt_y] = block_control.CreateBlock(x, cnt_y, color, hp);
				// Each restacked block shakes for SHUFFLE_TIME, the same time the completion
				// coroutine waits.
				iTween.ShakeScale(block_control.blocks[x, cnt_y].gameObject, iTween.Hash (
					"y", GameSetting.SHUFFLE_Y,
					"x", GameSetting.SHUFFLE_X,
					"time", GameSetting.SHUFFLE_TIME));
				cnt_y++;
			}
		}

		cutin_control.PlayEffect("Uzumaki");
		// Only the main field schedules the completion callback; other types return right after
		// the rebuild.
		if (type == BlockControl.MAKE_BLOCK_TYPE.MAIN_FIELD) {
			Debug.Log("シャッフル演出 未実装");
			// StartCoroutine by string finds the method by name, so renaming
			// complete_Skill_ShuffuleBlock without updating this string stops the coroutine from
			// starting.
			StartCoroutine("complete_Skill_ShuffuleBlock");
		}
	}

	/// <summary>
	/// Waits out the shake, stops the swirl effect and reports the finished shuffle to control.
	/// </summary>
	IEnumerator complete_Skill_ShuffuleBlock()
	{
		//シャッフル演出の時間待つ
		yield return new WaitForSeconds(GameSetting.SHUFFLE_TIME);
		
		Debug.Log("シャッフル演出 終了");

		cutin_control.StopEffect("Uzumaki");
		control.recv_Skill_ShuffuleBlock();
	}

	/// <summary>
	/// Clears the connect state, then for each direction that does not start at the grid edge asks
	/// rensa_checker to trace a line from (x, y); SKILL_PLUS traces the four straight directions
	/// and SKILL_CROSS the four diagonals, and any other step traces nothing. Skill_Cross_Wait
	/// later removes blocks by their CrossDeleteNum, starting from 1.
	/// </summary>
	public void Skill_Cross(int x, int y, MainControl.STEP skill_type)
	{
		block_control.rensa_checker.CleartConnectStatusAndBlock();
		
		// 上下左右の4つを消す
		if (skill_type == MainControl.STEP.SKILL_PLUS) {
			if (x > 0) {
				int id = 0;
				id = block_control.rensa_checker.check_connect_recurse_line(x, y, Block.COLOR_TYPE.NONE, id, RensaChecker.CHECK_DIR.LEFT);
			}
			if(x < GameSetting.BLOCK_NUM_X - 1) {
				int id = 0;
				id = block_control.rensa_checker.check_connect_recurse_line(x, y, Block.COLOR_TYPE.NONE, id, RensaChecker.CHECK_DIR.RIGHT);
			}
			if (y > 0) {
				int id = 0;
				id = block_control.rensa_checker.check_connect_recurse_line(x, y, Block.COLOR_TYPE.NONE, id, RensaChecker.CHECK_DIR.UP);
			}
			if (y < GameSetting.BLOCK_NUM_Y - 1) {
				int id = 0;
				id = block_control.rensa_checker.check_connect_recurse_line(x, y, Block.COLOR_TYPE.NONE, id, RensaChecker.CHECK_DIR.DOWN);
			}
		}
		// 斜めの4つを消す
		else if (skill_type == MainControl.STEP.SKILL_CROSS) {
			if (x > 0) {
				if (y > 0) {
					//左下
					int id = 0;
					id = block_control.rensa_checker.check_connect_recurse_line(x, y, Block.COLOR_TYPE.NONE, id, RensaChecker.CHECK_DIR.LEFT_DOWN);
				}
				if (y < GameSetting.BLOCK_NUM_Y - 1) {
					int id = 0;
					id = block_control.rensa_checker.check_connect_recurse_line(x, y, Block.COLOR_TYPE.NONE, id, RensaChecker.CHECK_DIR.LEFT_UP);
				}
			}
			if (x < GameSetting.BLOCK_NUM_X - 1) {
				if (y > 0) {
					//右下
					int id = 0;
					id = block_control.rensa_checker.check_connect_recurse_line(x, y, Block.COLOR_TYPE.NONE, id, RensaChecker.CHECK_DIR.RIGHT_DOWN);
				}
				if (y < GameSetting.BLOCK_NUM_Y - 1) {
					//うえ右
					int id = 0;
					id = block_control.rensa_checker.check_connect_recurse_line(x, y, Block.COLOR_TYPE.NONE, id, RensaChecker.CHECK_DIR.RIGHT_UP);
				}
			}
		}
	
		//消える順番を決める＠メインコントロール保持
		delete_index = 1;

		// Hands control to MainControl, which drives the wave-by-wave removal that follows.
		control.recv_Skill_Cross(skill_type);
	}
	/// <summary>
	/// Wave counter for the cross removal: reset to 1 in Skill_Cross and raised by one after each
	/// Skill_Cross_Wait call that found a match.
	/// </summary>
	int delete_index;
	/// <summary>
	/// Each call processes every block whose CrossDeleteNum equals delete_index. If none matches,
	/// the sequence ends through complete_Skill_Cross and delete_index is left unchanged; with
	/// waves 1 to 3 marked, the fourth call completes.
	/// </summary>
	public void Skill_Cross_Wait(){
		bool bFine = false;
		for (int i = 0; i < GameSetting.BLOCK_NUM_Y; i++) {
			for (int j = 0; j < GameSetting.BLOCK_NUM_X; j++) {
				if(block_control.blocks[j,i] != null && block_control.blocks[j,i].CrossDeleteNum == delete_index) {
					bFine = true;
					//プレイヤーキャラブロックなら、最初のブロックとみなして、ダメージないけど通常と同じ処理に
					if (block_control.blocks[j, i].isPlayerCharacterBlock() && delete_index != 1) {
						continue;
					}

					if (block_control.blocks[j, i].GetColorType() == Block.COLOR_TYPE.CHAR_901 || block_control.blocks[j, i].GetColorType() == Block.COLOR_TYPE.CHAR_BLACK) {
						// Enemy blocks take 3 damage per wave; one left with hp above zero stays
						// on the field.
						block_control.blocks[j, i].hp -= 3;
						block_control.vanish_fx_control.DamageEffect(block_control.blocks[j, i], control.objWork);
						if(block_control.blocks[j, i].hp <= 0){
							if(block_control.blocks[j, i].GetColorType() == Block.COLOR_TYPE.CHAR_901){
								Singleton<SoundManager>.instance.PlayEnemyDeathVoice();
								control.AddEnemyScore(0);//Block.SCORE_KIND.ENEMY
							} else {
								Singleton<SoundManager>.instance.PlaySE("se101");
								//スコア加算
								control.AddEnemyScore(1);//Block.SCORE_KIND.BOSS
							}
						}
					}

					// Removal depends only on hp <= 0, so a non-enemy block is removed only if its
					// hp is already at or below zero.
					if(block_control.blocks[j,i].hp <= 0){
						control.recvDeleteBlock(block_control.blocks[j,i]);
						// recvDeleteBlock sees the block's original color; it is set to CROSS only
						// afterwards, before the destroy effect.
						block_control.blocks[j,i].SetColorType(Block.COLOR_TYPE.CROSS);
						block_control.vanish_fx_control.MasuDestroyEffect(block_control.blocks[j,i], control.objWork);
						DestroyObject(block_control.blocks[j, i].gameObject);
						// Nulling the cell lets later waves and the following fall treat it as
						// empty.
						block_control.blocks[j,i] = null;
					}

				}
			}
		}
		if (bFine == false){
			complete_Skill_Cross();
		}else{
			delete_index++;
		}
	}
	void complete_Skill_Cross()
	{
		Debug.Log("X字消し演出 終了");

		control.recv_Skill_Cross_Complete();
	}

	//色がつながるまでブロックを再帰的に変更
	void RandomColorChange_BlockOne_recurse(int x, int y, int select_color, RensaChecker.CHECK_DIR check_dir) {
		if(x >= 0 && check_dir == RensaChecker.CHECK_DIR.LEFT){
			if(! RandomColorChange_BlockOne(x, y, select_color)) { return; }
			RandomColorChange_BlockOne_recurse(x-1,  y,  select_color, check_dir);
		} else if(x <= GameSetting.BLOCK_NUM_X-1 && check_dir == RensaChecker.CHECK_DIR.RIGHT){
			if(! RandomColorChange_BlockOne(x, y, select_color)) { return; }
			RandomColorChange_BlockOne_recurse(x+1,  y,  select_color, check_dir);
		} else if(y >= 0 && check_dir == RensaChecker.CHECK_DIR.UP){
			if(! RandomColorChange_BlockOne(x, y, select_color)) { return; }
			RandomColorChange_BlockOne_recurse(x,  y-1,  select_color, check_dir);
		} else if(y <= GameSetting.BLOCK_NUM_Y-1 && check_dir == RensaChecker.CHECK_DIR.DOWN){
			if(! RandomColorChange_BlockOne(x, y, select_color)) { return; }
			RandomColorChange_BlockOne_recurse(x,  y+1,  select_color, check_dir);
		}
	}

	/// <summary>
	/// Removes the trigger block, picks the least common present color and recolors the unbroken
	/// run of blocks on each of the four arms before reporting and moving to FALL.
	/// </summary>
	public void Skill_Plus_ChangeToSmallestColor(int x, int y, int[] existColorType = null) {
		DeleteBlockOneForce(x, y);

		// 最初に選ばれた色
		int select_color = 2;

		// 出てる色の中で最小の数の色を探す
		List<int> colorList = new List<int>();
		// existColorType must hold at least five counts; a null array throws here.
		colorList.Add(existColorType[0]);
		colorList.Add(existColorType[1]);
		colorList.Add(existColorType[2]);
		colorList.Add(existColorType[3]);
		colorList.Add(existColorType[4]);
		colorList.RemoveAll(c => c == 0);
		colorList.Sort();
		
		// After dropping zero counts and sorting, colorList[0] is the smallest count of a present
		// color; if no color is present select_color stays at 2. With counts {4,0,7,2,9} the
		// minimum present is 2, so color 3 is used.
		for(int k=0; k<5; k++){
			if(colorList.Count == 0) break;
			// On a tie the lowest index wins: counts {3,0,3,5,0} select color 0.
			if(colorList[0] == existColorType[k]){
				select_color = k;
				break;
			}
		}

		// 上下左右の4つ
		if (x > 0) {
			RandomColorChange_BlockOne_recurse(x - 1, y, select_color, RensaChecker.CHECK_DIR.LEFT);
		}
		if(x < GameSetting.BLOCK_NUM_X - 1) {
			//--->
			RandomColorChange_BlockOne_recurse(x + 1, y, select_color, RensaChecker.CHECK_DIR.RIGHT);
		}
		if (y > 0) {
			//下
			RandomColorChange_BlockOne_recurse(x, y - 1, select_color, RensaChecker.CHECK_DIR.UP);
		}
		if (y < GameSetting.BLOCK_NUM_Y - 1) {
			//上
			RandomColorChange_BlockOne_recurse(x, y + 1, select_color, RensaChecker.CHECK_DIR.DOWN);
		}
		control.recv_Skill_RandomColorBom();
		control.recv_ChangeStep(MainControl.STEP.FALL);
	}

	/// <summary>
	/// Picks a color from existColorType and marks every block of that color with
	/// ToBeVanished(true); the cells are not nulled here. When no color can be chosen, the trigger
	/// is still removed and control still notified, but nothing is marked and false is returned.
	/// </summary>
	public bool RandomColorDelete(int _x, int _y, int[] existColorType = null) {
		bool ret = true;

		Block.COLOR_TYPE selected = BlockMaker.getNextColorRandomFromMainField(existColorType);
		Debug.Log("ランダム色消し　select_color:" + selected);
		if(selected == Block.COLOR_TYPE.NONE) {
			Debug.Log("例外：ランダムで色を決定できない");
			ret = false;
		}

		DeleteBlockOneForce(_x, _y);
				
		if(ret == true){
			// selectedのブロックをすべて削除する
			for (int i = 0; i < GameSetting.BLOCK_NUM_Y; i++) {
				for (int j = 0; j < GameSetting.BLOCK_NUM_X; j++) {
					if(block_control.blocks[j,i] != null){
						if(block_control.blocks[j,i].GetColorType() == selected){
							control.recvDeleteBlock(block_control.blocks[j,i]);
							block_control.blocks[j,i].ToBeVanished(true);
							block_control.vanish_fx_control.MasuDestroyEffect(block_control.blocks[j,i], control.objWork);
						}
					}
				}
			}
		}

		control.recv_Skill_RandomColorDelete();

		return ret;
	}
	
	/// <summary>
	/// Empty cells and player character blocks are left alone; enemy blocks take 3 damage and are
	/// scored when defeated.
	/// </summary>
	public void DeleteBlockOne(int _x, int _y, bool bEnemyCheck = false){
		if(block_control.blocks[_x,_y] == null)return;
		
		if (block_control.blocks[_x, _y].isPlayerCharacterBlock()) {
			return;
		}

		if (block_control.blocks[_x, _y].GetColorType() == Block.COLOR_TYPE.CHAR_901 || block_control.blocks[_x, _y].GetColorType() == Block.COLOR_TYPE.CHAR_BLACK) {
			block_control.blocks[_x, _y].hp -= 3;
			block_control.vanish_fx_control.DamageEffect(block_control.blocks[_x, _y], control.objWork);
			if(block_control.blocks[_x, _y].hp <= 0){
				if(block_control.blocks[_x, _y].GetColorType() == Block.COLOR_TYPE.CHAR_901){
					Singleton<SoundManager>.instance.PlayEnemyDeathVoice();
					control.AddEnemyScore(0);//Block.SCORE_KIND.ENEMY
				} else {
					Singleton<SoundManager>.instance.PlaySE("se101");
					//スコア加算
					control.AddEnemyScore(1);//Block.SCORE_KIND.BOSS
				}
			}
		}

		// For a non-enemy block removal depends only on hp <= 0, so a non-enemy block with hp
		// above zero stays on the field.
		if(block_control.blocks[_x,_y].hp <= 0){
			control.recvDeleteBlock(block_control.blocks[_x,_y]);
			block_control.vanish_fx_control.MasuDestroyEffect(block_control.blocks[_x,_y], control.objWork);
			DestroyObject(block_control.blocks[_x, _y].gameObject);
			block_control.blocks[_x,_y] = null;
		}
	}
	
	/// <summary>
	/// Removes the block whatever its type or hp, without calling recvDeleteBlock or adding score.
	/// </summary>
	public void DeleteBlockOneForce(int _x, int _y){
		if(block_control.blocks[_x,_y] == null)return;

		block_control.vanish_fx_control.MasuDestroyEffect(block_control.blocks[_x,_y], control.objWork);
		DestroyObject(block_control.blocks[_x, _y].gameObject);
		block_control.blocks[_x,_y] = null;
	}
	
	/// <summary>
	/// Force-removes the trigger, then applies DeleteBlockOne to each of the eight neighbours that
	/// lies inside the grid; at (0, 0) only three neighbours are hit.
	/// </summary>
	public void Bom(int x, int y) {
		// 周辺3*3を削除する
		DeleteBlockOneForce(x, y);

		// 上下左右の4つ
		if (x > 0) {
			//<---
			DeleteBlockOne(x - 1, y, true);
		}
		if(x < GameSetting.BLOCK_NUM_X - 1) {
			//--->
			DeleteBlockOne(x + 1, y, true);
		}
		if (y > 0) {
			//下
			DeleteBlockOne(x, y - 1, true);
		}
		if (y < GameSetting.BLOCK_NUM_Y - 1) {
			//上
			DeleteBlockOne(x, y + 1, true);
		}

		//斜めの4つ
		if (x > 0) {
			if (y > 0) {
				DeleteBlockOne(x - 1, y - 1, true);
			}
			if (y < GameSetting.BLOCK_NUM_Y - 1) {
				DeleteBlockOne(x - 1, y + 1, true);
			}
		}
		if (x < GameSetting.BLOCK_NUM_X - 1) {
			if (y > 0) {
				DeleteBlockOne(x + 1, y - 1, true);
			}
			if (y < GameSetting.BLOCK_NUM_Y - 1) {
				DeleteBlockOne(x + 1, y + 1, true);
			}
		}

		control.recv_Skill_Bom();

		control.recv_ChangeStep(MainControl.STEP.FALL);
	}
	
	
	/// <summary>
	/// Removes only the trigger block; the added time is passed through to control.
	/// </summary>
	public void TimeBoost(int _x, int _y, float _add_time) {
		DeleteBlockOneForce(_x, _y);
		
		control.recv_Skill_TimeBoost(_add_time);
		control.recv_ChangeStep(MainControl.STEP.FALL);
	}

	/// <summary>
	/// Picks a source color, then a different destination color, and recolors every source-colored
	/// block. The bSakiSkillEffect flag is cleared on every block and set only on recolored ones.
	/// Control receives both colors even when a choice failed and nothing was recolored.
	/// </summary>
	public bool RandomColorChange(int _x, int _y, int[] existColorType) {
		bool ret = true;

		Block.COLOR_TYPE src_color = BlockMaker.getNextColorRandomFromMainField(existColorType);
		Debug.Log("ランダム色変更　src_color :" + src_color);
		if(src_color == Block.COLOR_TYPE.NONE) {
			Debug.Log("例外：ランダムで色を決定できない");
			ret = false;
		}

		Block.COLOR_TYPE dest_color;
		// Zeroing the source count removes it from the second pick; this writes into the caller's
		// array.
		existColorType[(int)src_color] = 0;//src_color番目の色の存在はなかったことにして
		dest_color = BlockMaker.getNextColorRandomFromMainField(existColorType);
		if(dest_color == Block.COLOR_TYPE.NONE) {
			Debug.Log("例外：srcと違う色を決定できない");
			ret = false;
		}

		Debug.Log(string.Format("ランダム色変え src_color:{0} -> dest_color:{1}", src_color, dest_color));

		DeleteBlockOneForce(_x, _y);
		
		if(ret == true){
			// src_colorのブロックをdest_colorに変更する
			for (int i = 0; i < GameSetting.BLOCK_NUM_Y; i++) {
				for (int j = 0; j < GameSetting.BLOCK_NUM_X; j++) {
					if(block_control.blocks[j,i] != null){
						block_control.blocks[j,i].bSakiSkillEffect = false;
						if(block_control.blocks[j,i].GetColorType() == src_color){
							block_control.blocks[j,i].bSakiSkillEffect = true;
							block_control.blocks[j,i].SetColorType(dest_color);
						}
					}
				}
			}
		}

		control.recv_Skill_RandomColorChange_Step(dest_color, src_color);

		return ret;
	}
	
	/// <summary>
	/// Returns false only for an empty cell, which is what ends the recursive walk. A color_index
	/// of -1 draws a random color. Enemy blocks take 3 damage and change color only when defeated,
	/// player character blocks never change, and other blocks take the new color.
	/// </summary>
	public bool RandomColorChange_BlockOne(int _x, int _y, int color_index = -1) {
		if(block_control.blocks[_x,_y] == null)return false;
		if(color_index == -1){
			color_index = (int)BlockMaker.getNextColorRandom();
		}
		if(block_control.blocks[_x, _y].GetColorType() == Block.COLOR_TYPE.CHAR_901 || block_control.blocks[_x, _y].GetColorType() == Block.COLOR_TYPE.CHAR_BLACK) {
			block_control.blocks[_x, _y].hp -= 3;
			block_control.vanish_fx_control.DamageEffect(block_control.blocks[_x, _y], control.objWork);
			if (block_control.blocks[_x, _y].hp <= 0) {
				if(block_control.blocks[_x, _y].GetColorType() == Block.COLOR_TYPE.CHAR_901){
					Singleton<SoundManager>.instance.PlayEnemyDeathVoice();
					control.AddEnemyScore(0);//Block.SCORE_KIND.ENEMY
				} else {
					Singleton<SoundManager>.instance.PlaySE("se101");
					//スコア加算
					control.AddEnemyScore(1);//Block.SCORE_KIND.BOSS
				}
				block_control.blocks[_x, _y].SetColorType((Block.COLOR_TYPE)color_index);
			}
		}
		else {
			if (block_control.blocks[_x, _y].isPlayerCharacterBlock() == false) {
				//プレイヤーキャラブロック以外なら変更
				block_control.blocks[_x, _y].SetColorType((Block.COLOR_TYPE)color_index);
			}
		}
		return true;
	}
	
	/// <summary>
	/// Recolors to color index 0 the cells up to two steps along each straight arm and one step on
	/// each diagonal. The second-step guards need a one-cell margin, so at x = 1 only x = 0 is hit
	/// on the left. The next step is RENSA_CHECK, not FALL.
	/// </summary>
	public void RandomColorBom(int x, int y) {
		DeleteBlockOneForce(x, y);

		int color_index = 0;
		
		// 上下左右の4つ
		if (x > 0) {
			RandomColorChange_BlockOne(x - 1, y, color_index);
			if(x - 1 > 0){
				RandomColorChange_BlockOne(x - 2, y, color_index);
			}
		}
		if(x < GameSetting.BLOCK_NUM_X - 1) {
			RandomColorChange_BlockOne(x + 1, y, color_index);
			if(x + 1 < GameSetting.BLOCK_NUM_X - 1){
				RandomColorChange_BlockOne(x + 2, y, color_index);
			}
		}
		if (y > 0) {
			RandomColorChange_BlockOne(x, y - 1, color_index);
			if(y - 1 > 0){
				RandomColorChange_BlockOne(x, y - 2, color_index);
			}
		}
		if (y < GameSetting.BLOCK_NUM_Y - 1) {
			RandomColorChange_BlockOne(x, y + 1, color_index);
			if(y + 1 < GameSetting.BLOCK_NUM_Y - 1){
				RandomColorChange_BlockOne(x, y + 2, color_index);
			}
		}

		//斜めの4つ
		if (x > 0) {
			if (y > 0) {
				RandomColorChange_BlockOne(x - 1, y - 1, color_index);
			}
			if (y < GameSetting.BLOCK_NUM_Y - 1) {
				RandomColorChange_BlockOne(x - 1, y + 1, color_index);
			}
		}
		if (x < GameSetting.BLOCK_NUM_X - 1) {
			if (y > 0) {
				RandomColorChange_BlockOne(x + 1, y - 1, color_index);
			}
			if (y < GameSetting.BLOCK_NUM_Y - 1) {
				RandomColorChange_BlockOne(x + 1, y + 1, color_index);
			}
		}

		control.recv_Skill_RandomColorBom();

		control.recv_ChangeStep(MainControl.STEP.RENSA_CHECK);
	}

	/// <summary>
	/// Removes only the trigger block, then hands off to control.recv_Skill_Slant.
	/// </summary>
	public void Slant(int x, int y) {
		DeleteBlockOneForce(x, y);
		control.recv_Skill_Slant();
	}
}
