/*
 * Finds groups of same-colored blocks on the blocks grid and marks them to vanish. CheckConnect
 * works in two phases. First it scans every block in the four straight directions and flags, in
 * connect_first_check, cells that start or end a straight run of at least
 * GameSetting.RENSA_NUM_RULE. Then it flood-fills four-way from each flagged cell, marks the group
 * with ToBeVanished(true), reports each block to control and finally calls recvChainBlock.
 * FirstStowge_CheckConnect runs the same scan but returns only one cell's group size. The walkers
 * share connect_status and connect_block, so CleartConnectStatusAndBlock runs before each pass;
 * blocks and control must be assigned first.
 */
using UnityEngine;

public class RensaChecker
{
	/// <summary>
	/// Gets recvDeleteBlockRensa for each block CheckConnect marks, and one recvChainBlock per call
	/// that marked any; only CheckConnect uses it.
	/// </summary>
	public MainControl control;
	/// <summary>
	/// Indexed [x, y] with x below BLOCK_NUM_X and y below BLOCK_NUM_Y; a null entry is an empty
	/// cell, which every walker treats as a wall.
	/// </summary>
	public Block[,] blocks;

	/// <summary>
	/// UNCHECKED is 0, so a newly allocated status array already reads UNCHECKED; only CONNECTED is
	/// ever tested.
	/// </summary>
	public enum  CONNECT_STATUS
	{
		NONE       =  -1,
		UNCHECKED,
		CONNECTED,
		NUM
	}
	
	/// <summary>
	/// Compared with Equals, which for a struct with no override compares x and y field by field,
	/// so two indices of the same cell are equal.
	/// </summary>
	public struct BlockIndex
	{
		public int x;
		public int y;
	};

	/// <summary>
	/// Only CheckConnect sets CONNECTED. Every walker except check_connect_recurse_line stops at
	/// such a cell, and the mark lasts until the next CleartConnectStatusAndBlock.
	/// </summary>
	public CONNECT_STATUS[,] connect_status; // 連鎖チェック状態
	/// <summary>
	/// Cells gathered by the current walk; only the first connect_count entries are meaningful. It
	/// is sized BLOCK_NUM_X * BLOCK_NUM_Y, so a walk that collects every cell once still fits.
	/// </summary>
	public BlockIndex[] connect_block;
	/// <summary>
	/// Seed cells for the flood fill. A cell is set when its own straight scan reaches
	/// RENSA_NUM_RULE, and also when it is the cell where another scan reaches it.
	/// </summary>
	public bool[,] connect_first_check;

	/// <summary>
	/// Step offsets used by the walkers: LEFT (-1, 0), RIGHT (+1, 0), UP (0, -1), DOWN (0, +1),
	/// LEFT_DOWN (-1, -1), LEFT_UP (-1, +1), RIGHT_DOWN (+1, -1), RIGHT_UP (+1, +1).
	/// </summary>
	public enum CHECK_DIR
	{
		NONE       = -1,
		LEFT,
		RIGHT,
		UP,
		DOWN,
		LEFT_UP,
		RIGHT_UP,
		LEFT_DOWN,
		RIGHT_DOWN,
		NUM
	}

    /// <summary>
    /// Allocates new arrays instead of clearing in place, so CONNECTED marks and collected indices
    /// from earlier walks are dropped; connect_first_check is left alone.
    /// </summary>
    public void CleartConnectStatusAndBlock()
    {
        connect_status = new CONNECT_STATUS[GameSetting.BLOCK_NUM_X, GameSetting.BLOCK_NUM_Y];
        connect_block = new BlockIndex[GameSetting.BLOCK_NUM_X * GameSetting.BLOCK_NUM_Y];

        for (int i = 0; i < GameSetting.BLOCK_NUM_Y; ++i)
        {
            for (int j = 0; j < GameSetting.BLOCK_NUM_X; ++j)
            {
                connect_status[j, i] = CONNECT_STATUS.UNCHECKED;
            }
        }
    }

    /// <summary>
    /// Returns the size of the four-way same-color group containing (_x, _y), but only when the
    /// scan flags that exact cell; otherwise it returns 0. Example with RENSA_NUM_RULE 3 and red
    /// blocks only at (0,0), (1,0), (2,0) and (1,1): the RIGHT scan from (0,0) reaches 3, so (0,0)
    /// returns 4. Both (1,0) and (1,1) return 0, because no straight scan from or ending at them
    /// reaches 3.
    /// </summary>
    public int FirstStowge_CheckConnect(int _x, int _y)
    {
        bool bChecked = false;
        CleartConnectStatusAndBlock();

        connect_first_check = new bool[GameSetting.BLOCK_NUM_X, GameSetting.BLOCK_NUM_Y];
        for (int i = 0; i < GameSetting.BLOCK_NUM_Y; ++i)
        {
            for (int j = 0; j < GameSetting.BLOCK_NUM_X; ++j)
            {
                connect_first_check[j, i] = false;
            }
        }

        for (int i = 0; i < GameSetting.BLOCK_NUM_Y; ++i)
        {
            for (int j = 0; j < GameSetting.BLOCK_NUM_X; ++j)
            {
                if (blocks[j, i] == null)
                {
                    continue;
                }

                // A scan runs only toward a side that exists and only while the cell is unflagged.
                // The cell's own color is passed as previous_color, so the first recursive step
                // appends the cell itself at index 0 and counts it.
                if (j > 0 && !connect_first_check[j, i])
                {
                    int connect_count = 0;
                    connect_count = check_connect_recurse_first(j, i, blocks[j, i].GetColorType(), connect_count, CHECK_DIR.LEFT);
                    if (connect_count >= GameSetting.RENSA_NUM_RULE)
                    {
                        connect_first_check[j, i] = true;
                    }
                }

                if (j < GameSetting.BLOCK_NUM_X - 1 && !connect_first_check[j, i])
                {
                    int connect_count = 0;
                    connect_count = check_connect_recurse_first(j, i, blocks[j, i].GetColorType(), connect_count, CHECK_DIR.RIGHT);
                    if (connect_count >= GameSetting.RENSA_NUM_RULE)
                    {
                        connect_first_check[j, i] = true;
                    }
                }

                if (i > 0 && !connect_first_check[j, i])
                {
                    int connect_count = 0;
                    connect_count = check_connect_recurse_first(j, i, blocks[j, i].GetColorType(), connect_count, CHECK_DIR.UP);
                    if (connect_count >= GameSetting.RENSA_NUM_RULE)
                    {
                        connect_first_check[j, i] = true;
                    }
                }

                if (i < GameSetting.BLOCK_NUM_Y - 1 && !connect_first_check[j, i])
                {
                    int connect_count = 0;
                    connect_count = check_connect_recurse_first(j, i, blocks[j, i].GetColorType(), connect_count, CHECK_DIR.DOWN);
                    if (connect_count >= GameSetting.RENSA_NUM_RULE)
                    {
                        connect_first_check[j, i] = true;
                    }
                }
            }
        }

        // Drops the indices left by the scans before the flood fill; the flags in
        // connect_first_check survive.
        CleartConnectStatusAndBlock();

        //自分自身　使用済みでないなら、使用しては行けないので返す
        if (!connect_first_check[_x, _y])
        {
            return 0;
        }

        // Passing COLOR_TYPE.NONE makes the start cell reset the list, so every same-colored block
        // four-way connected to it is counted, not only the straight run.
        int resultTotalCnt = check_connect_recurse(_x, _y, Block.COLOR_TYPE.NONE, 0);

        return resultTotalCnt;
    }

    /// <summary>
    /// Runs the same flagging scan as FirstStowge_CheckConnect, then flood-fills from each flagged
    /// cell in row-major order (y outer, x inner) and marks every group of at least RENSA_NUM_RULE.
    /// </summary>
    public void CheckConnect() 
	{
		bool bChecked = false;
		CleartConnectStatusAndBlock();
		
		connect_first_check = new bool[GameSetting.BLOCK_NUM_X,GameSetting.BLOCK_NUM_Y];
		for(int i = 0;i < GameSetting.BLOCK_NUM_Y;++i)
		{
			for(int j = 0;j < GameSetting.BLOCK_NUM_X;++j)
			{
				connect_first_check[j,i] = false;
			}
        }

        for (int i = 0; i < GameSetting.BLOCK_NUM_Y; ++i)
        {
            for (int j = 0; j < GameSetting.BLOCK_NUM_X; ++j)
            {
                if (blocks[j, i] == null)
                {
                    continue;
                }

                if (j > 0 && !connect_first_check[j, i])
                {
                    int connect_count = 0;
                    connect_count = check_connect_recurse_first(j, i, blocks[j, i].GetColorType(), connect_count, CHECK_DIR.LEFT);
                    if (connect_count >= GameSetting.RENSA_NUM_RULE)
                    {
                        connect_first_check[j, i] = true;
                    }
                }

                if (j < GameSetting.BLOCK_NUM_X - 1 && !connect_first_check[j, i])
                {
                    int connect_count = 0;
                    connect_count = check_connect_recurse_first(j, i, blocks[j, i].GetColorType(), connect_count, CHECK_DIR.RIGHT);
                    if (connect_count >= GameSetting.RENSA_NUM_RULE)
                    {
                        connect_first_check[j, i] = true;
                    }
                }

                if (i > 0 && !connect_first_check[j, i])
                {
                    int connect_count = 0;
                    connect_count = check_connect_recurse_first(j, i, blocks[j, i].GetColorType(), connect_count, CHECK_DIR.UP);
                    if (connect_count >= GameSetting.RENSA_NUM_RULE)
                    {
                        connect_first_check[j, i] = true;
                    }
                }

                if (i < GameSetting.BLOCK_NUM_Y - 1 && !connect_first_check[j, i])
                {
                    int connect_count = 0;
                    connect_count = check_connect_recurse_first(j, i, blocks[j, i].GetColorType(), connect_count, CHECK_DIR.DOWN);
                    if (connect_count >= GameSetting.RENSA_NUM_RULE)
                    {
                        connect_first_check[j, i] = true;
                    }
                }
            }
        }
		
		
		// Statuses are cleared once for the whole loop, so CONNECTED marks from one group persist.
		// A later flagged cell inside that group returns 0 at the CONNECTED test, so the group is
		// not reported twice.
		CleartConnectStatusAndBlock();
		for(int i = 0;i < GameSetting.BLOCK_NUM_Y;++i)
		{
			for(int j = 0;j < GameSetting.BLOCK_NUM_X;++j)
			{
				if(connect_first_check[j,i] == false)
				{
					continue;
				}
				
				int connect_count = 0;
				connect_count = check_connect_recurse(j,i,Block.COLOR_TYPE.NONE,connect_count);
				
				if(connect_count >= GameSetting.RENSA_NUM_RULE)
				{
					// connect_block still holds this fill's cells in indices 0 to connect_count -
					// 1. Each one is set CONNECTED, marked to vanish and passed to control.
					for(int k = 0;k < connect_count;++k)
					{
						BlockIndex index = connect_block[k];
						{
							connect_status[index.x, index.y] = CONNECT_STATUS.CONNECTED;
                            blocks[index.x, index.y].ToBeVanished(true);
                            control.recvDeleteBlockRensa(blocks[index.x, index.y]);
                            bChecked = true;
                        }
                    }
				}
			}
		}
		
		
		
		// Called at most once per CheckConnect, after every matched block has been reported.
		if(bChecked)
		{
            control.recvChainBlock();
		}
	}
	
	/// <summary>
	/// Four-way flood fill over same-colored blocks that appends each new cell to connect_block and
	/// returns the updated count. Null cells, colors at or above Block.CHARA_COLOR_FIRST, CONNECTED
	/// cells and cells already in the list return the count unchanged. Recursion depth can reach
	/// the group size.
	/// </summary>
	int check_connect_recurse( int x,int y,Block.COLOR_TYPE previous_color,int connect_count)
	{
		if(blocks[x,y] == null)
		{
			return connect_count;
		}
		
		if(blocks[x,y].GetColorType() >= Block.CHARA_COLOR_FIRST)
		{
			return connect_count;
		}
		
		if(connect_status[x,y] == CONNECT_STATUS.CONNECTED)
		{
			return connect_count;
		}

        BlockIndex index;
        index.x = x;
        index.y = y;

        bool bChecked = false;
        // This linear search over the cells gathered so far stops a cell from being counted twice,
        // so stepping back to a visited neighbor ends there.
        for (int i = 0; i < connect_count; ++i)
        {
            if (connect_block[i].Equals(index))
            {
                bChecked = true;
                break;
            }
        }
        if (bChecked)
        {
            return connect_count;
        }

        // 連鎖計測開始
        if (previous_color == Block.COLOR_TYPE.NONE)
		{
			connect_block[0] = index;
			connect_count = 1;
		}
		else if(blocks[x,y].GetColorType() == previous_color)
		{
			connect_block[connect_count] = index;
			connect_count++;
		}
		
		// A block of a different color is neither added nor explored, which keeps the fill to one
		// color. Neighbors receive this block's color as previous_color.
		if(previous_color == Block.COLOR_TYPE.NONE||blocks[x,y].GetColorType() == previous_color)
		{
			if(x > 0) {
				connect_count = check_connect_recurse(x - 1,y,blocks[x,y].GetColorType(),connect_count);
			}
			if(x < GameSetting.BLOCK_NUM_X - 1) {
				connect_count = check_connect_recurse(x + 1,y,blocks[x,y].GetColorType(),connect_count);
			}
			if(y > 0) {
				connect_count = check_connect_recurse(x,y - 1,blocks[x,y].GetColorType(),connect_count);
			}
			if(y < GameSetting.BLOCK_NUM_Y - 1) {
				connect_count = check_connect_recurse(x,y + 1,blocks[x,y].GetColorType(),connect_count);
            }
        }

        return connect_count;
    }

    /// <summary>
    /// Counts same-colored blocks in a straight line from (x, y) in check_dir, using the same
    /// exclusions as check_connect_recurse. The walk stops at the first mismatched, null or
    /// excluded cell, at the grid edge, or once the count reaches RENSA_NUM_RULE. Only one branch
    /// below matches check_dir, so the walk never turns. This file's callers pass only the four
    /// straight directions.
    /// </summary>
    int check_connect_recurse_first(int x, int y, Block.COLOR_TYPE previous_color, int connect_count, CHECK_DIR check_dir)
    {
        if (blocks[x, y] == null)
        {
            return connect_count;
        }

        if (blocks[x, y].GetColorType() >= Block.CHARA_COLOR_FIRST)
        {
            return connect_count;
        }

        if (connect_status[x, y] == CONNECT_STATUS.CONNECTED)
        {
            return connect_count;
        }

        BlockIndex index;
        index.x = x;
        index.y = y;

        bool bChecked = false;
        for (int i = 0; i < connect_count; ++i)
        {
            if (connect_block[i].Equals(index))
            {
                bChecked = true;
                break;
            }
        }
        if (bChecked)
        {
            return connect_count;
        }

        // 連鎖計測開始
        if (previous_color == Block.COLOR_TYPE.NONE)
        {
            connect_block[0] = index;
            connect_count = 1;
        }
        else if (blocks[x, y].GetColorType() == previous_color)
        {
            connect_block[connect_count] = index;
            connect_count++;
        }
        //既定の連鎖数に達したら、再帰を止める
        if (connect_count >= GameSetting.RENSA_NUM_RULE)
        {
            // Flagging the cell where the count reaches the rule also flags the far end of the
            // run. With rule 3, a RIGHT scan from (0, 0) over three reds flags (2, 0).
            connect_first_check[x, y] = true;
            return connect_count;
        }

        if (previous_color == Block.COLOR_TYPE.NONE || blocks[x, y].GetColorType() == previous_color)
        {
            if (x > 0 && check_dir == CHECK_DIR.LEFT)
            {
                connect_count = check_connect_recurse_first(x - 1, y, blocks[x, y].GetColorType(), connect_count, CHECK_DIR.LEFT);
            }
            if (x < GameSetting.BLOCK_NUM_X - 1 && check_dir == CHECK_DIR.RIGHT)
            {
                connect_count = check_connect_recurse_first(x + 1, y, blocks[x, y].GetColorType(), connect_count, CHECK_DIR.RIGHT);
            }
            if (y > 0 && check_dir == CHECK_DIR.UP)
            {
                connect_count = check_connect_recurse_first(x, y - 1, blocks[x, y].GetColorType(), connect_count, CHECK_DIR.UP);
            }
            if (y < GameSetting.BLOCK_NUM_Y - 1 && check_dir == CHECK_DIR.DOWN)
            {
                connect_count = check_connect_recurse_first(x, y + 1, blocks[x, y].GetColorType(), connect_count, CHECK_DIR.DOWN);
            }
            if (x > 0 && y > 0 && check_dir == CHECK_DIR.LEFT_DOWN)
            {
                connect_count = check_connect_recurse_first(x - 1, y - 1, blocks[x, y].GetColorType(), connect_count, CHECK_DIR.LEFT_DOWN);
            }
            if (x > 0 && y < GameSetting.BLOCK_NUM_Y - 1 && check_dir == CHECK_DIR.LEFT_UP)
            {
                connect_count = check_connect_recurse_first(x - 1, y + 1, blocks[x, y].GetColorType(), connect_count, CHECK_DIR.LEFT_UP);
            }
            if (x < GameSetting.BLOCK_NUM_X - 1 && y > 0 && check_dir == CHECK_DIR.RIGHT_DOWN)
            {
                connect_count = check_connect_recurse_first(x + 1, y - 1, blocks[x, y].GetColorType(), connect_count, CHECK_DIR.RIGHT_DOWN);
            }
            if (x < GameSetting.BLOCK_NUM_X - 1 && y < GameSetting.BLOCK_NUM_Y - 1 && check_dir == CHECK_DIR.RIGHT_UP)
            {
                connect_count = check_connect_recurse_first(x + 1, y + 1, blocks[x, y].GetColorType(), connect_count, CHECK_DIR.RIGHT_UP);
            }
        }

        return connect_count;
    }

    /// <summary>
    /// Walks a straight line from (x, y) in check_dir and numbers every non-null block by its
    /// 1-based position through SetCrossDeleteNum, returning how many it passed. It ignores color,
    /// CONNECTED status and CHARA_COLOR_FIRST, stopping only at a null cell or the grid edge. It
    /// writes into connect_block, so CleartConnectStatusAndBlock must have allocated that first.
    /// Example: starting at (2, 3) with NONE and LEFT, over blocks at (1, 3) and (0, 3), numbers
    /// them 1, 2, 3 and returns 3.
    /// </summary>
    public int check_connect_recurse_line(int x, int y, Block.COLOR_TYPE previous_color, int connect_count, CHECK_DIR check_dir)
    {
        if (blocks[x, y] == null)
        {
            return connect_count;
        }

        BlockIndex index;
        index.x = x;
        index.y = y;

        bool bChecked = false;
        for (int i = 0; i < connect_count; ++i)
        {
            if (connect_block[i].Equals(index))
            {
                bChecked = true;
                break;
            }
        }
        if (bChecked)
        {
            return connect_count;
        }

        // 連鎖計測開始
        if (previous_color == Block.COLOR_TYPE.NONE)
        {
            connect_block[0] = index;
            connect_count = 1;
            blocks[x, y].SetCrossDeleteNum(connect_count);
        }
        else
        {
            connect_block[connect_count] = index;
            connect_count++;
            blocks[x, y].SetCrossDeleteNum(connect_count);
        }

        {
            if (x > 0 && check_dir == CHECK_DIR.LEFT)
            {
                connect_count = check_connect_recurse_line(x - 1, y, blocks[x, y].GetColorType(), connect_count, CHECK_DIR.LEFT);
            }
            if (x < GameSetting.BLOCK_NUM_X - 1 && check_dir == CHECK_DIR.RIGHT)
            {
                connect_count = check_connect_recurse_line(x + 1, y, blocks[x, y].GetColorType(), connect_count, CHECK_DIR.RIGHT);
            }
            if (y > 0 && check_dir == CHECK_DIR.UP)
            {
                connect_count = check_connect_recurse_line(x, y - 1, blocks[x, y].GetColorType(), connect_count, CHECK_DIR.UP);
            }
            if (y < GameSetting.BLOCK_NUM_Y - 1 && check_dir == CHECK_DIR.DOWN)
            {
                connect_count = check_connect_recurse_line(x, y + 1, blocks[x, y].GetColorType(), connect_count, CHECK_DIR.DOWN);
            }
            if (x > 0 && y > 0 && check_dir == CHECK_DIR.LEFT_DOWN)
            {
                connect_count = check_connect_recurse_line(x - 1, y - 1, blocks[x, y].GetColorType(), connect_count, CHECK_DIR.LEFT_DOWN);
            }
            if (x > 0 && y < GameSetting.BLOCK_NUM_Y - 1 && check_dir == CHECK_DIR.LEFT_UP)
            {
                connect_count = check_connect_recurse_line(x - 1, y + 1, blocks[x, y].GetColorType(), connect_count, CHECK_DIR.LEFT_UP);
            }
            if (x < GameSetting.BLOCK_NUM_X - 1 && y > 0 && check_dir == CHECK_DIR.RIGHT_DOWN)
            {
                connect_count = check_connect_recurse_line(x + 1, y - 1, blocks[x, y].GetColorType(), connect_count, CHECK_DIR.RIGHT_DOWN);
            }
            if (x < GameSetting.BLOCK_NUM_X - 1 && y < GameSetting.BLOCK_NUM_Y - 1 && check_dir == CHECK_DIR.RIGHT_UP)
            {
                connect_count = check_connect_recurse_line(x + 1, y + 1, blocks[x, y].GetColorType(), connect_count, CHECK_DIR.RIGHT_UP);
            }
        }

        return connect_count;
    }

    /// <summary>
    /// Undoes vanish marks by calling ToBeVanished(false) on every non-null block; connect_status
    /// and the other arrays are untouched.
    /// </summary>
    public void ClearConnect() 
	{
		for(int i=0;i < GameSetting.BLOCK_NUM_Y;++i)
		{
			for(int j=0;j < GameSetting.BLOCK_NUM_X;++j)
			{
				if(blocks[j,i] != null)
				{
                    blocks[j, i].ToBeVanished(false);
                }
			}
		}
		
	}
	
	//*斜め消し是正
	public void CheckConnect_Skill_Slant()
	{
		// For each block and each diagonal that stays on the grid, counts the same-colored
		// diagonal run starting at that block. When the run reaches 3, it walks the run again and
		// marks every block in it to vanish. The threshold is a fixed 3, not RENSA_NUM_RULE, and
		// nothing is reported to control.
		bool bChecked = false;
		for(int i = 0;i < GameSetting.BLOCK_NUM_Y;++i) {
			for(int j = 0;j < GameSetting.BLOCK_NUM_X;++j) {
				if(blocks[j,i] == null) {
					continue;
				}
				
				// Each bounds test matches the first step of its direction. For example, LEFT_DOWN
				// steps to (j - 1, i - 1), so it needs j > 0 and i > 0.
				if(j > 0 && i > 0) {
					CleartConnectStatusAndBlock();
					int connect_count = 0;
					connect_count = check_connect_recurse_slant(j,i,blocks[j,i].GetColorType(),connect_count,CHECK_DIR.LEFT_DOWN,false);
					if(connect_count >= 3) {
						//*斜めブロックを消す
						blocks[j,i].ToBeVanished(true);
						CleartConnectStatusAndBlock();
						// The second walk, with bDelete true, marks each block of the run. State
						// is cleared first so that cells collected by the counting walk do not cut
						// it short. The count passed in makes new entries start at that index.
						connect_count = check_connect_recurse_slant(j,i,blocks[j,i].GetColorType(),connect_count,CHECK_DIR.LEFT_DOWN,true,true);
						bChecked = true;
					}
				}
				if(j > 0 && i < GameSetting.BLOCK_NUM_Y - 1) {
					CleartConnectStatusAndBlock();
					int connect_count = 0;
					connect_count = check_connect_recurse_slant(j,i,blocks[j,i].GetColorType(),connect_count,CHECK_DIR.LEFT_UP,false);
					if(connect_count >= 3) {
						//*斜めブロックを消す
						blocks[j,i].ToBeVanished(true);
						CleartConnectStatusAndBlock();
						connect_count = check_connect_recurse_slant(j,i,blocks[j,i].GetColorType(),connect_count,CHECK_DIR.LEFT_UP,true,true);
						bChecked = true;
					}
				}
				if(j < GameSetting.BLOCK_NUM_X - 1 && i > 0) {
					CleartConnectStatusAndBlock();
					int connect_count = 0;
					connect_count = check_connect_recurse_slant(j,i,blocks[j,i].GetColorType(),connect_count,CHECK_DIR.RIGHT_DOWN,false);
					if(connect_count >= 3) {
						//*斜めブロックを消す
						blocks[j,i].ToBeVanished(true);
						CleartConnectStatusAndBlock();
						connect_count = check_connect_recurse_slant(j,i,blocks[j,i].GetColorType(),connect_count,CHECK_DIR.RIGHT_DOWN,true,true);
						bChecked = true;
					}
				}
				if(j < GameSetting.BLOCK_NUM_X - 1 && i < GameSetting.BLOCK_NUM_Y - 1) {
					CleartConnectStatusAndBlock();
					int connect_count = 0;
					connect_count = check_connect_recurse_slant(j,i,blocks[j,i].GetColorType(),connect_count,CHECK_DIR.RIGHT_UP,false);
					if(connect_count >= 3) {
						//*斜めブロックを消す
						blocks[j,i].ToBeVanished(true);
						CleartConnectStatusAndBlock();
						connect_count = check_connect_recurse_slant(j,i,blocks[j,i].GetColorType(),connect_count,CHECK_DIR.RIGHT_UP,true,true);
						bChecked = true;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The same straight-line walk as check_connect_recurse_first but without the threshold stop,
	/// so it follows the whole same-colored run in check_dir. With bDelete true, each counted block
	/// gets ToBeVanished(true), and the flag passes to every recursive call; bDeleteCount is not
	/// read here.
	/// </summary>
	int check_connect_recurse_slant( int x,int y,Block.COLOR_TYPE previous_color,int connect_count,CHECK_DIR check_dir,bool bDelete = false, bool bDeleteCount = false)
	{
		if(blocks[x,y] == null) {
			return connect_count;
		}
		
		if(blocks[x,y].GetColorType() >= Block.CHARA_COLOR_FIRST) {
			return connect_count;
		}
		
		if(connect_status[x,y] == CONNECT_STATUS.CONNECTED) {
			return connect_count;
		}

        BlockIndex index;
        index.x = x;
        index.y = y;

        bool bChecked = false;
        for (int i = 0; i < connect_count; ++i)
        {
            if (connect_block[i].Equals(index))
            {
                bChecked = true;
                break;
            }
        }
        if (bChecked)
        {
            return connect_count;
        }

        // 連鎖計測開始
        if (previous_color == Block.COLOR_TYPE.NONE)
		{
			connect_block[0] = index;
			connect_count = 1;
			if(bDelete == true) {
				//*削除マーキング
                blocks[x, y].ToBeVanished(true);
            }
        }
        else if (blocks[x, y].GetColorType() == previous_color)
        {
            connect_block[connect_count] = index;
            connect_count++;
            if (bDelete == true) {
				//*削除マーキング
                blocks[x, y].ToBeVanished(true);
            }
        }

		if(previous_color == Block.COLOR_TYPE.NONE||blocks[x,y].GetColorType() == previous_color)
		{
			if(x > 0 && check_dir == CHECK_DIR.LEFT) {
				connect_count = check_connect_recurse_slant(x - 1,y,blocks[x,y].GetColorType(),connect_count,CHECK_DIR.LEFT,bDelete);
			}
			if(x < GameSetting.BLOCK_NUM_X - 1 && check_dir == CHECK_DIR.RIGHT) {
				connect_count = check_connect_recurse_slant(x + 1,y,blocks[x,y].GetColorType(),connect_count,CHECK_DIR.RIGHT,bDelete);
			}
			if(y > 0 && check_dir == CHECK_DIR.UP) {
				connect_count = check_connect_recurse_slant(x,y - 1,blocks[x,y].GetColorType(),connect_count,CHECK_DIR.UP,bDelete);
			}
			if(y < GameSetting.BLOCK_NUM_Y - 1 && check_dir == CHECK_DIR.DOWN) {
				connect_count = check_connect_recurse_slant(x,y + 1,blocks[x,y].GetColorType(),connect_count,CHECK_DIR.DOWN,bDelete);
            }
			if(x > 0 && y > 0 && check_dir == CHECK_DIR.LEFT_DOWN) {
				connect_count = check_connect_recurse_slant(x - 1,y - 1,blocks[x,y].GetColorType(),connect_count,CHECK_DIR.LEFT_DOWN,bDelete);
            }
			if(x > 0 && y < GameSetting.BLOCK_NUM_Y - 1 && check_dir == CHECK_DIR.LEFT_UP) {
				connect_count = check_connect_recurse_slant(x - 1,y + 1,blocks[x,y].GetColorType(),connect_count,CHECK_DIR.LEFT_UP,bDelete);
			}
			if(x < GameSetting.BLOCK_NUM_X - 1 && y > 0 && check_dir == CHECK_DIR.RIGHT_DOWN) {
				connect_count = check_connect_recurse_slant(x + 1,y - 1,blocks[x,y].GetColorType(),connect_count,CHECK_DIR.RIGHT_DOWN,bDelete);
			}
			if(x < GameSetting.BLOCK_NUM_X - 1 && y < GameSetting.BLOCK_NUM_Y - 1 && check_dir == CHECK_DIR.RIGHT_UP) {
				connect_count = check_connect_recurse_slant(x + 1,y + 1,blocks[x,y].GetColorType(),connect_count,CHECK_DIR.RIGHT_UP,bDelete);
			}
		}
		
		return connect_count;
	}
}
