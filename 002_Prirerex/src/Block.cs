/*
 * Holds one grid cell's state: its COLOR_TYPE, grid place, movement step and hp. SetColorType
 * takes the sprite from the static masuSprites table, which BlockControl fills before creating
 * blocks, and derives hp from the color. The character range checks depend on the declared order
 * of COLOR_TYPE, and isVanished reports the VANISHED step that ToBeVanished sets.
 */
using UnityEngine;




public class Block : MonoBehaviour {

        // 順番はスプライトと連動している
	public enum COLOR_TYPE
	{
		/// <summary>
		/// Values RED through YELLOW are 0 to 4 and also index per-color arrays such as
		/// is_color_enable; NUM is the size of the sprite table.
		/// </summary>
		NONE = -1,
		RED,
		BLUE, GREEN, PURPLE, YELLOW,
		CHAR_101,
		CHAR_102,
		CHAR_103,
		CHAR_104,
		CHAR_105,
		CHAR_106,
		CHAR_121,
		CHAR_122,
		CHAR_123,
		CHAR_901,
		CHAR_903,
		CHAR_999,
		CHAR_BLACK,
		CROSS,
		PLUS,
		NUM,
		MIKA = CHAR_101, REI = CHAR_102, YUKI = CHAR_103, RIYO = CHAR_104, KAZEHA = CHAR_105, SAKI = CHAR_106,	// キャラ名での別名
		SIGEHIRA = CHAR_121, NOBUSIGE = CHAR_122, KURENAI = CHAR_123
	};
	 public static int NORMAL_COLOR_NUM = 5;
    public static COLOR_TYPE NORMAL_COLOR_FIRST = COLOR_TYPE.RED;
    public static COLOR_TYPE NORMAL_COLOR_LAST = COLOR_TYPE.YELLOW;
    /// <summary>
    /// Counts the 13 members from CHAR_101 through CHAR_BLACK.
    /// </summary>
    public static int CHARA_COLOR_NUM = 13;
    public static COLOR_TYPE CHARA_COLOR_FIRST = COLOR_TYPE.CHAR_101;
    public static COLOR_TYPE CHARA_COLOR_LAST = COLOR_TYPE.CHAR_BLACK;
    public static COLOR_TYPE PLAYER_COLOR_FIRST = COLOR_TYPE.CHAR_101;
    public static COLOR_TYPE PLAYER_COLOR_LAST = COLOR_TYPE.CHAR_123;
    public static COLOR_TYPE ENEMY_COLOR_FIRST = COLOR_TYPE.CHAR_901;
    public static COLOR_TYPE ENEMY_COLOR_LAST = COLOR_TYPE.CHAR_BLACK;
		public enum STEP
		{
			NONE = -1,
			IDLE,
			VANISHING,
			VACANT,
			FALL,
			SHAKING,
		        VANISH_RESERVE,
			VANISHED,
		        NUM
		}
		public struct PlaceIndex
		{
			public int x, y;
		}
	
		public MainControl MainControl;
		public Vector3 start_transform;
		public Vector3 goal_transform;
		
		public float fall_velocity;
		public int hp;
		public bool bSakiSkillEffect = false;

		private COLOR_TYPE color;

		/// <summary>
		/// PlaceIndex is a struct, so GetPlaceIndex hands out a copy and SetPlaceIndex must write
		/// this field directly.
		/// </summary>
		public PlaceIndex place = new PlaceIndex();
		public STEP step;
		
		public int CrossDeleteNum;
	
		public void SetPlaceIndex( int _x , int _y)
		{
			place.x = _x;
			place.y = _y;
		}
		
		public PlaceIndex GetPlaceIndex()
		{
			return place;
		}
	
		public COLOR_TYPE GetColorType()
		{
			return color;
		}
	
		//色と色付きブロックのスプライトを設定するセッター
		public void SetColorType(COLOR_TYPE color)
		{
			this.color = color;
	        Color mcolor;
                switch (this.color) {
                    case COLOR_TYPE.RED:    mcolor = Color.red; break;
                    case COLOR_TYPE.BLUE:   mcolor = Color.blue; break;
                    case COLOR_TYPE.GREEN:  mcolor = Color.green; break;
                    case COLOR_TYPE.PURPLE: mcolor = new Color(0.819F, 0f, 0.49f);break;
                    case COLOR_TYPE.YELLOW: mcolor = Color.yellow; break;
                    case COLOR_TYPE.CROSS:  mcolor = Color.white; break;
                    case COLOR_TYPE.PLUS:   mcolor = Color.white; break;
                    default:                mcolor = Color.red; break;
                }
                
                SpriteRenderer sr=this.GetComponent<SpriteRenderer>();
                // The color must lie from 0 to NUM minus one; NONE would index outside the table.
                sr.sprite = masuSprites[(int)this.color];
                // hp is 3 for CHAR_901, 1 for CHAR_BLACK and 0 for every other color, so each
                // recolor resets hp.
                if (this.color == COLOR_TYPE.CHAR_901) {
                    hp = 3;
                } else if (this.color == COLOR_TYPE.CHAR_BLACK) {
                    hp = 1;
    	        } else {
                    hp = 0;
    	        }
		}
	
		public void ToBeVanished(bool sw)
		{
			// Marks the block vanished whichever way sw goes; sw only picks half or full opacity.
			step = Block.STEP.VANISHED;
			Color sprite_color = GetComponent<Renderer>().material.color;
			if (sw) {
				sprite_color.a = 0.5F;
			} else {
				sprite_color.a = 1;
			}
			GetComponent<Renderer>().material.color = sprite_color;
		}
	
		public bool isVanished()
		{
			if( step == Block.STEP.VANISHED)
			{
				return true;
			}
			return false;
		}
	
		public bool isAllCharacterBlock()
		{
			// Inclusive range in enum order, CHAR_101 through CHAR_BLACK, which spans both the
			// player and enemy ranges; CROSS and PLUS fall outside it.
			if( CHARA_COLOR_FIRST <= color && color <= CHARA_COLOR_LAST ) {
				return true;
			}
			return false;
		}

		public bool isPlayerCharacterBlock()
		{
			if( PLAYER_COLOR_FIRST <= color && color <= PLAYER_COLOR_LAST ) {
				return true;
			}
			return false;
		}

		public bool isEnemyCharacterBlock()
		{
			if( ENEMY_COLOR_FIRST <= color && color <= ENEMY_COLOR_LAST ) {
				return true;
			}
			return false;
		}

		public void PlayAnimation( string strName ) {
		}
	
	public void SetCrossDeleteNum(int index)
	{
		CrossDeleteNum = index;
	}
	/// <summary>
	/// Shared by every block and indexed by COLOR_TYPE; assigned by BlockControl.InitSprite.
	/// </summary>
	public static Sprite[] masuSprites;
}
