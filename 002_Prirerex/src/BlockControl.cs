/*
 * Owns the block grid, a main field of BLOCK_NUM_X by BLOCK_NUM_Y cells plus ceiling rows, and
 * creates, recolors, moves and destroys its Block objects. Init must run first: it builds the
 * sprite table, a BlockMaker for starting colors, the grid, and a RensaChecker sharing that grid.
 * ReadyGame then fills and colors the main field, while MakeAddBlock stages new blocks in the
 * ceiling rows.
 */
using UnityEngine;

public class BlockControl : MonoBehaviour
{
    public MainControl control;
        public GameObject BlockPrefab;
        /// <summary>
        /// InitSprite maps masuSprite0 through masuSprite19 onto COLOR_TYPE values 0 to 19.
        /// </summary>
        public Sprite masuSprite0; public Sprite masuSprite1; public Sprite masuSprite2; public Sprite masuSprite3; public Sprite masuSprite4; public Sprite masuSprite5; public Sprite masuSprite6;
        public Sprite masuSprite7; public Sprite masuSprite8; public Sprite masuSprite9; public Sprite masuSprite10; public Sprite masuSprite11; public Sprite masuSprite12; public Sprite masuSprite13;
        public Sprite masuSprite14; public Sprite masuSprite15; public Sprite masuSprite16; public Sprite masuSprite17; public Sprite masuSprite18; public Sprite masuSprite19;
        public VanishEffectControl vanish_fx_control;

	/// <summary>
	/// Indexed [x, y]; rows at or above CEILING hold ceiling blocks and are drawn one unit higher.
	/// </summary>
	public Block[,] blocks;
	public RensaChecker rensa_checker;
	
    public BlockMaker block_maker;
	
	/// <summary>
	/// One flag per normal color, all true after Init; getNthEnableColor and BlockMaker's
	/// candidates skip false entries.
	/// </summary>
	public bool[] is_color_enable;

        public System.Collections.Generic.List<int> listCharaAppearance = new System.Collections.Generic.List<int>();
    /// <summary>
    /// Counts only enabled colors: with flags {true, false, true, true, true}, n = 1 returns GREEN;
    /// an n past the last enabled color returns NONE.
    /// </summary>
    public Block.COLOR_TYPE getNthEnableColor(int n) {

		Block.COLOR_TYPE ret = Block.COLOR_TYPE.NONE;
		int count = 0;
		for(int i=0; i< is_color_enable.Length; i++) {
			if(is_color_enable[i]==false)	continue;
			if(count == n) {
				ret = (Block.COLOR_TYPE)(i);
				break;
			}
			count++;
		}
		return ret;
	}

	public enum MAKE_BLOCK_TYPE
	{
		NONE = -1,
		ALL = 0,
		MAIN_FIELD = 1,
		CEILING = 2,
	}

	public Block CreateBlock(int x, int y, int color_index, int hp=0)
	{
		GameObject obj = (GameObject)Instantiate( BlockPrefab );
		Block block = obj.GetComponent<Block>();
		Vector3 pos = CreatePosition( x, y );
		block.transform.position = pos;
		block.transform.localScale =new Vector3(0.5F, 0.5F);
		// -1 asks for a random normal color.
		if(color_index==-1) {
			color_index = (int)BlockMaker.getNextColorRandom();
		}
		block.SetColorType((Block.COLOR_TYPE)color_index);
		block.SetPlaceIndex(x,y);
		block.MainControl = control;
        // Overrides the hp SetColorType just derived from the color, so the block keeps the hp the
        // caller passes.
        block.hp = hp;
        block.gameObject.transform.parent = control.objWork.transform;
		return block;
	}

        public Vector3 CreatePosition( int index_x, int index_y ) {
               Vector3 vecRet=new Vector3();
                // Each index step adds 0.62 units, so index_x 3 sits 1.86 units right of index_x
                // 0; the other terms shift the whole grid by a fixed amount.
                vecRet.x = index_x - index_x * 0.38f - ((float)GameSetting.BLOCK_NUM_X / 2) + 1.64f;
                vecRet.y = index_y - index_y * 0.38f - ((float)GameSetting.BLOCK_NUM_Y / 2) + 0.25f * 7.95f;
                // Rows at or above CEILING are lifted one more unit.
                if( index_y >= GameSetting.CEILING ) {
                    vecRet.y += 1f;
                }
                return vecRet;
        }

        public void MakeMainBlock() {
                for (int i = 0; i < GameSetting.BLOCK_NUM_Y; ++i) {
                        for (int j = 0 ; j < GameSetting.BLOCK_NUM_X; j++) {
                                if(blocks[j,i]==null) {
                                   blocks[j, i] = CreateBlock(j, i, -1, 0);
                                }
                        }
                }
        }

        public void ClearCeiligBlock() {
            for (int i=GameSetting.CEILING; i<GameSetting.BLOCK_NUM_Y+GameSetting.CEILING;++i) {
	    	    for( int j = 0; j < GameSetting.BLOCK_NUM_X; j++)
                {
                   if(blocks[j,i]!=null) {
                          DestroyObject(blocks[j,i].gameObject);
                          blocks[j, i] = null;
                   }
                }
            }
        }

        public void MakeCelingBlock()
        {
            for (int i=GameSetting.CEILING; i<GameSetting.BLOCK_NUM_Y+GameSetting.CEILING;++i) {
	    	    for( int j = 0; j < GameSetting.BLOCK_NUM_X; j++)
                {
                   if(blocks[j,i]==null) {
                   	blocks[j, i] = CreateBlock(j, i, -1, 0);
                   }
                }
            }
        }

    /// <summary>
    /// Needs every main-field cell filled, as MakeMainBlock leaves it. Resetting connect_arrow_num
    /// restarts BlockMaker's allowance of picks that reach the chain rule. Cells are recolored one
    /// by one from row 0, so each test sees cells already recolored beside random ones not yet
    /// reached.
    /// </summary>
    public void SetTumikomiMainBlock() {
			block_maker.connect_arrow_num = GameSetting.FIRST_STOWAGE_NUM;
    	for (int i = 0; i < GameSetting.BLOCK_NUM_Y; ++i) {
			for (int j = 0 ; j < GameSetting.BLOCK_NUM_X; j++) {
				int tmp_color_index = (int)block_maker.getNextColorStart(j, i);
				blocks[j, i].SetColorType((Block.COLOR_TYPE)tmp_color_index);
			}
    	}


        var listAddCharaID = CharactorControl.get().GetStartAddCharaList();
        var listUsedIndex = new System.Collections.Generic.List<int>();
        foreach (var char_index in listAddCharaID)
        {
            bool isAppearSameChara = false;
            foreach (var appear_index in listCharaAppearance)
            {
                if (appear_index == char_index) {
                   isAppearSameChara = true;
                   break;
                }
            }
            if (isAppearSameChara == false) {
                listCharaAppearance.Add(char_index);
            }

	    	// Rolls again until a cell not taken by another character turns up, so the loop ends
	    	// only while there are no more IDs than main-field cells.
	    	while (true) {
	    		int index = UnityEngine.Random.Range(0, GameSetting.BLOCK_NUM_X * GameSetting.BLOCK_NUM_Y);
                if (listUsedIndex.Contains(index)) {
                    continue;
                }
                listUsedIndex.Add(index);
	    		blocks[index % GameSetting.BLOCK_NUM_X, index/(GameSetting.BLOCK_NUM_Y-1)].SetColorType((Block.COLOR_TYPE)char_index);
	    		break;
	    	}
        }

        CharactorControl.get().ClearAddCharaList();
	
    }

    /// <summary>
    /// Each empty main-field cell gets a new block in the cell CEILING rows above it, colored with
    /// queued characters first and random normal colors for the rest.
    /// </summary>
    public void MakeAddBlock()
    {
        // In last bonus mode the ceiling is filled with random colors instead, and no character is
        // placed.
        if (control.bLastBonusMode)
        {
            MakeCelingBlock();
            return;
        }
        Singleton<SoundManager>.instance.PlaySE("se104");
        // New blocks wait in add so the scan reads only the main field as it was; writing straight
        // into blocks could fill a cell the scan has yet to test when CEILING is smaller than
        // BLOCK_NUM_Y.
        Block[,] add = new Block[GameSetting.BLOCK_NUM_X, GameSetting.BLOCK_NUM_Y];
        int num_add = 0;
        //天井はみ出し部分に
        for (int i=0; i<GameSetting.BLOCK_NUM_Y;++i)
        {
            for (int j=0 ; j<GameSetting.BLOCK_NUM_X;++j) {
                if(blocks[j, i] == null) {
                    // RED is a placeholder; the final color is set in the placing loop.
                    add[j, i] = CreateBlock(j, i + GameSetting.CEILING, (int)Block.COLOR_TYPE.RED, 0);
                    ++num_add;
                }
            }
        }

	    var listCharaID = CharactorControl.get().GetNextAddCharaList();
	
        int[] color_type_tables = new int[num_add];
    	// With 4 empty cells and 2 character IDs the table becomes ID, ID, random, random; IDs
    	// past num_add are not placed.
    	for (int i=0;i<num_add;++i) {
			if (i < listCharaID.Count) {
				color_type_tables[i] = listCharaID[i];
                bool isAppearSameChara = false;
                foreach (var appear_index in listCharaAppearance) {
                    if (appear_index == listCharaID[i]) {
                       isAppearSameChara = true;
                       break;
                    }
                }
                if (isAppearSameChara == false) {
                    listCharaAppearance.Add(listCharaID[i]);
                }

			   if (color_type_tables[i] == 14 || color_type_tables[i] == 17) {
					Singleton<SoundManager>.instance.PlaySE("se100");
			   }
			} else {
				color_type_tables[i] = (int)BlockMaker.getNextColorRandom();
			}
		}
        // Each new cell, in scan order, takes the color_type_tables entry named by the next
        // index_table value.
        int[] index_table = Util.RandomShuffule(color_type_tables.Length);
        int count = 0;
        for (int i=0; i<GameSetting.BLOCK_NUM_Y;++i)
        {
            for (int j=0 ; j<GameSetting.BLOCK_NUM_X;++j) {
                if(add[j, i] != null) {
                    blocks[j, i + GameSetting.CEILING] = add[j, i];
                    // SetColorType also sets the hp for the final color.
                    blocks[j, i + GameSetting.CEILING].SetColorType((Block.COLOR_TYPE)color_type_tables[index_table[count++]]);
                }
            }
        }

        CharactorControl.get().ClearAddCharaList();
    }
 
		
		public void ClearFieldBlock()
	    {
	    	for( int i = 0; i < GameSetting.BLOCK_NUM_Y; ++i)
	    	{
	    		for( int j = 0; j < GameSetting.BLOCK_NUM_X; j++)
		        {
					if(blocks[j,i]!=null) {
		        		DestroyObject(blocks[j,i].gameObject);
		        		blocks[j, i] = null;
					}
		        }
	    	}
	    }
		public void UpdateFieldBlock()
	    {
			foreach( var block in blocks ) {
	        	if (block != null) {
					block.transform.position = CreatePosition( block.place.x, block.place.y );
	        	}
	        }
	    }

        //全てのメイン対象のブロックが落下終了か判定する
	    public bool isAllBlockIDLE()
	    {
	    	// Checks the main field only; null cells count as idle.
	    	bool ret = true;
	    	for( int i = 0; i < GameSetting.BLOCK_NUM_Y; ++i)
	    	{
	    		for( int j = 0; j < GameSetting.BLOCK_NUM_X; j++)
		        {
					if(blocks[j,i]!=null) {
						if( blocks[j,i].step != Block.STEP.IDLE )
		        		{
		        			ret = false;
		        			break;
		        		}
					}
		        }
	    	}
	    	return ret;
	    }
	
	
	/// <summary>
	/// True when any block in rows 1 up to the top ceiling row has an empty cell directly below it;
	/// row 0 has no cell below and is skipped.
	/// </summary>
	public bool isAllBlockFalling(){
		for( int i = 1; i < GameSetting.BLOCK_NUM_Y+GameSetting.CEILING; ++i){
	    	for( int j = 0; j < GameSetting.BLOCK_NUM_X; j++){
				if(blocks[j,i]!=null && blocks[j, i-1] == null) {
					return true;
	        	}
	        }
	    }
		return false;
	}

		/// <summary>
		/// Moves the block at src into dest, snaps it to its goal_transform, marks it IDLE and
		/// empties src; src must hold a block.
		/// </summary>
		public void SwapBlock(int dest_x, int dest_y, int src_x, int src_y)
	    {
	    	//位置を入力が飽きにしてスワップ移動＋フィックス

			GameObject obj = blocks[src_x, src_y].gameObject;
			obj.transform.position = blocks[src_x, src_y].goal_transform;
			
            blocks[dest_x, dest_y] = blocks[src_x, src_y];

            blocks[dest_x, dest_y].SetPlaceIndex(dest_x, dest_y);
            blocks[dest_x, dest_y].hp = blocks[src_x, src_y].hp;
            blocks[dest_x, dest_y].step = Block.STEP.IDLE;
            blocks[src_x, src_y] = null;
	    }

        /// <summary>
        /// Publishes the table as Block.masuSprites, which SetColorType reads, so it must run
        /// before any block is created.
        /// </summary>
        void InitSprite() {
            var spriteTables = new Sprite[(int)Block.COLOR_TYPE.NUM];
            spriteTables[(int)Block.COLOR_TYPE.RED] = masuSprite0;
            spriteTables[(int)Block.COLOR_TYPE.BLUE] =masuSprite1;
            spriteTables[(int)Block.COLOR_TYPE.GREEN] = masuSprite2;
            spriteTables[(int)Block.COLOR_TYPE.PURPLE] = masuSprite3;
            spriteTables[(int)Block.COLOR_TYPE.YELLOW] = masuSprite4;

			spriteTables[(int)Block.COLOR_TYPE.CHAR_101] = masuSprite5;
			spriteTables[(int)Block.COLOR_TYPE.CHAR_102] = masuSprite6;
			spriteTables[(int)Block.COLOR_TYPE.CHAR_103] = masuSprite7;
			spriteTables[(int)Block.COLOR_TYPE.CHAR_104] = masuSprite8;
			spriteTables[(int)Block.COLOR_TYPE.CHAR_105] = masuSprite9;
			spriteTables[(int)Block.COLOR_TYPE.CHAR_106] = masuSprite10;

			spriteTables[(int)Block.COLOR_TYPE.CHAR_121] = masuSprite11;
			spriteTables[(int)Block.COLOR_TYPE.CHAR_122] = masuSprite12;
			spriteTables[(int)Block.COLOR_TYPE.CHAR_123] = masuSprite13;

			spriteTables[(int)Block.COLOR_TYPE.CHAR_901] = masuSprite14;
			spriteTables[(int)Block.COLOR_TYPE.CHAR_903] = masuSprite15;
			spriteTables[(int)Block.COLOR_TYPE.CHAR_999] = masuSprite16;

			spriteTables[(int)Block.COLOR_TYPE.CHAR_BLACK] = masuSprite17;

			spriteTables[(int)Block.COLOR_TYPE.CROSS] = masuSprite18;
			spriteTables[(int)Block.COLOR_TYPE.PLUS] = masuSprite19;
          
            
            Block.masuSprites = spriteTables;
        }

        /// <summary>
        /// Order matters: sprites first, then BlockMaker, which needs control and this, then the
        /// grid; RensaChecker holds the same array, so reassigning blocks later would leave it on
        /// the old one.
        /// </summary>
        public void Init( MainControl _control ) {
            control = _control;
            InitSprite();
        	block_maker = new BlockMaker();
        	block_maker.control = this.control;
        	block_maker.block_control = this;
        	block_maker.create();
        	
        	blocks = new Block[GameSetting.BLOCK_NUM_X, GameSetting.BLOCK_NUM_Y + GameSetting.CEILING];
            rensa_checker = new RensaChecker();
            rensa_checker.control = control;
            rensa_checker.blocks = blocks;
			
			is_color_enable = new bool[Block.NORMAL_COLOR_NUM];
			for(int i=0;i<is_color_enable.Length;++i) {
				is_color_enable[i] = true;
            }
        }
		
		/// <summary>
		/// Must follow Init: clears the character record, fills empty main-field cells, then
		/// recolors them for the start.
		/// </summary>
		public void ReadyGame(){
            listCharaAppearance.Clear();
		    MakeMainBlock();  			//盤面のみブロック生成
	    	SetTumikomiMainBlock();  	//盤面のみブロック色積み込み
		}
	
		public void Reset()
		{
            ClearCeiligBlock();
			ClearFieldBlock();
		}
}
