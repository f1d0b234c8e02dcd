/*
 * Chooses normal block colors. The static methods roll colors directly or from per-color counts,
 * while getNextColorStart tries each normal color in one cell through the RensaChecker and keeps
 * the colors with the highest connection count. Counts at or over RENSA_NUM_RULE are allowed only
 * while connect_arrow_num is above zero, and create must run before getNextColorStart.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BlockMaker
{
	public MainControl control;
	public BlockControl block_control;
	/// <summary>
	/// Decremented each time a starting pick reaches RENSA_NUM_RULE.
	/// </summary>
	public int connect_arrow_num = 1;
	protected List<int> connect_num;
	protected List<Block.COLOR_TYPE> candidates;
	
	public void create()
	{
		connect_num = new List<int>();
		for( int i = 0; i < Block.NORMAL_COLOR_NUM; ++i){
			connect_num.Add(0);
		}
		candidates = new List<Block.COLOR_TYPE>();
	}
	
	public static Block.COLOR_TYPE getNextColorRandom()
	{
		Block.COLOR_TYPE ret = Block.COLOR_TYPE.NONE;
		// The upper bound of the int Random.Range is exclusive, hence the +1 to include YELLOW.
		ret = (Block.COLOR_TYPE)UnityEngine.Random.Range((int)Block.NORMAL_COLOR_FIRST, (int)Block.NORMAL_COLOR_LAST+1);
		return ret;
	}
	
	public static Block.COLOR_TYPE getNextColorRandomFromMainField( int[] existColorType = null )
	{
		Block.COLOR_TYPE ret = Block.COLOR_TYPE.NONE;
		
		// 6個以上あるカラーを探す
		int start_index = UnityEngine.Random.Range( 0, Block.NORMAL_COLOR_NUM );
		// Scans circularly from a random start: with counts {2, 0, 7, 1, 0} and start 4, it checks
		// 4, 0 and 1, then returns GREEN at 2.
		int loop_count = 0;
		while(true)
		{
			if ( existColorType[start_index]>=6 ) {
				ret = (Block.COLOR_TYPE)(start_index);
				return ret;
			}
			if( ++start_index >= Block.NORMAL_COLOR_NUM ) {
				start_index = 0;
			}
			if ( ++loop_count >= Block.NORMAL_COLOR_NUM ) {
				Debug.Log("エラー:全てのテーブルをチェックしたが、６個以上あるカラーが一つもなかった");
				ret = Block.COLOR_TYPE.NONE;
				break;
			}
		}
		
		// 6個以上あるカラーが無いなら、とりあえず出てくるかもしれない色を探す
		if(ret==Block.COLOR_TYPE.NONE)
		{
			// No color reached 6, so any color with a nonzero count is taken the same way; NONE
			// when every count is 0.
			int start_index2 = UnityEngine.Random.Range( 0, Block.NORMAL_COLOR_NUM );
			int loop_count2 = 0;
			while(true)
			{
				if ( existColorType[start_index2]!=0 ) {
					ret = (Block.COLOR_TYPE)(start_index2);
					break;
				}
				if( ++start_index2 >= Block.NORMAL_COLOR_NUM ) {
					start_index2 = 0;
				}
				if ( ++loop_count2 >= Block.NORMAL_COLOR_NUM ) {
					Debug.Log("エラー:全てのテーブルをチェックしたが、一つもカラーが無かった");
					ret = Block.COLOR_TYPE.NONE;
					break;
				}
			}
		}
		
		return ret;
	}
	// エフェクトで色が変わるブロック用のRANDOM
	public static Block.COLOR_TYPE getNextColorRandomFromMainFieldAndNotColor(Block.COLOR_TYPE not_color)
	{
		Block.COLOR_TYPE ret = Block.COLOR_TYPE.NONE;
		
		// Rerolls until the color differs from not_color.
		do {
			ret = (Block.COLOR_TYPE)UnityEngine.Random.Range((int)Block.NORMAL_COLOR_FIRST, (int)Block.NORMAL_COLOR_LAST+1);
		} while( ret == not_color );
		return ret;
	}
	
	public Block.COLOR_TYPE getNextColorStart(int x, int y)
	{
		var block = block_control.blocks;
		//オロオロ　出来たブロックを一時的に登録する
		Block.COLOR_TYPE tmp_type = block[x, y].GetColorType();
		init_candidates();
		int dic_index;
		
		//オロオロ　さきに積み込むブロックにテスト用の色をいれる
		for(int i=0;i<Block.NORMAL_COLOR_NUM;++i)
		{
			// Each normal color is tried in the cell and its count stored; the saved color is put
			// back at the end, which also resets hp.
			block[x, y].SetColorType((Block.COLOR_TYPE)i);
			connect_num[i] = block_control.rensa_checker.FirstStowge_CheckConnect(x, y);
		}
		if(connect_arrow_num>0)
		{
			int max_affect = get_max_connect_num();
			erase_candidate_if_not(max_affect);
			// Among candidates tied at the highest count, one is picked at random.
			dic_index = UnityEngine.Random.Range(0, candidates.Count);
			
			// 最大影響値が連鎖ルール数以上になるなら、arrowを減らす
			if( connect_num[(int)candidates[dic_index]]>=GameSetting.RENSA_NUM_RULE ){
				Debug.Log( "積み込み connect_arrow_num :" + connect_arrow_num);
				--connect_arrow_num;
			}
		}
		else
		{
			// 連結数が連鎖ルール数以上になるものは除外する
			for(int i=candidates.Count-1;i>=0;--i)
			{
				// Colors that would reach the rule are dropped; if none remain, all enabled colors
				// come back and the highest count wins anyway.
				if(connect_num[(int)candidates[i]]>=GameSetting.RENSA_NUM_RULE) {
					candidates.RemoveAt(i);
				}
			}
			if( candidates.Count==0 ) {
				init_candidates();
			}
			int max_affect = get_max_connect_num();
			erase_candidate_if_not(max_affect);
			dic_index = UnityEngine.Random.Range(0, candidates.Count);
		}
		//オロオロ　空のブロックを埋めた
		block[x, y].SetColorType(tmp_type);
		return candidates[dic_index];
	}
	
	
	
	// 有効なカラーを探して送る
	private void init_candidates(){
		// Needs at least one enabled color; an empty list leaves no candidate to return.
		candidates.Clear();
		for(int i=0; i < Block.NORMAL_COLOR_NUM; ++i){
			if(block_control.is_color_enable[i] == false)	continue;
			candidates.Add((Block.COLOR_TYPE)i);
		}
	}
	
	private int get_max_connect_num()
	{
		// Ties keep the earlier candidate; candidates must not be empty.
		int max_index = 0;
		for(int i=1;i<candidates.Count;++i)
		{
			if(connect_num[(int)candidates[i]]>connect_num[(int)candidates[max_index]])
			{
				max_index = i;
			}
		}
		return connect_num[(int)candidates[max_index]];
	}
	
	private void erase_candidate_if_not(int connect_num)
	{
		// Removes from the back so RemoveAt does not shift entries not yet checked.
		for(int i=candidates.Count-1;i>=0;--i)
		{
			if(this.connect_num[(int)candidates[i]]!=connect_num){
				candidates.RemoveAt(i);
			}
		}
	}
	
	private void erase_color_from_candidates(Block.COLOR_TYPE color)
	{
		for(int i=candidates.Count-1;i>=0;--i)
		{
			if( candidates[i] == color ){
				candidates.RemoveAt(i);
			}
		}
	}
}
