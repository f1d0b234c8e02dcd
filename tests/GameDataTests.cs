/*
 * Checks the game's stored data and one board rule. It reads the score table, writes player and
 * character records through DataBase and reads them back, and loads the settings under a culture
 * whose decimal mark is a comma. It then asks the chain checker about a hand-built board. Both
 * tests run in the Engine collection and share its static state, so the board test destroys its
 * blocks and steps the engine before it ends.
 */
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class GameDataTests
{
	public GameDataTests()
	{
		// Saves go to a fixed folder under the system temp path, so this test's data never mixes
		// with another data folder.
		Application.DataFolder = Path.Combine(Path.GetTempPath(), "prirerex-tests-game");
	}

	[Fact]
	public void TablesLoadAndPlayerAndCharacterDataSurviveASaveAndReload()
	{
		DataBase db = DataBase.Instance;
		Assert.Equal(900, db.GetBaseScoreTable(3));
		// Index 0 of the score table gives the same value as index 1.
		Assert.Equal(db.GetBaseScoreTable(1), db.GetBaseScoreTable(0));

		db.LoadPlayerInfo();
		db.LoadCharInfo();
		db._PlayerInfo.high_score = 12345;
		db._PlayerInfo.play_count = 3;
		db._PlayerInfo.heart_datetime = "42";
		db.SavePlayerInfo();
		db.GetCharInfo((int)Block.COLOR_TYPE.REI).SetVoiceGetFlag(4);
		db.SaveCharInfo();

		// Reloading replaces the in-memory records with what the two saves wrote, so the asserts
		// below read stored values rather than the edits made above.
		db.LoadPlayerInfo();
		db.LoadCharInfo();
		Assert.Equal(12345, db._PlayerInfo.high_score);
		Assert.Equal(3, db._PlayerInfo.play_count);
		Assert.Equal("42", db._PlayerInfo.heart_datetime);
		Assert.Equal(1, db.GetCharInfo((int)Block.COLOR_TYPE.CHAR_102).voice_get_list[4]);
		// The player record ends up under the key PlayerData inside a PlayerPrefs.json file in
		// persistentDataPath.
		Assert.Contains("PlayerData", File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));

		// The settings read the same on a device whose numbers use a decimal comma.
		CultureInfo before = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		// With these separators, a parse of "0.05" that followed the current culture would not
		// give 0.05. The culture is restored in finally so later tests see the old one.
		comma.NumberFormat.NumberDecimalSeparator = ",";
		comma.NumberFormat.NumberGroupSeparator = ".";
		CultureInfo.CurrentCulture = comma;
		try { GameSetting.LoadSetting(); }
		finally { CultureInfo.CurrentCulture = before; }
		Assert.Equal(0.05f, GameSetting.FALL_VELOCITY);
		Assert.Equal(0.2f, GameSetting.VANISH_TIME);
	}

	[Fact]
	public void ChainCheckerNeedsAStraightRunOfThreeThenTakesTheWholeGroup()
	{
		Block.masuSprites = new Sprite[(int)Block.COLOR_TYPE.NUM];
		RensaChecker checker = new RensaChecker();
		checker.blocks = new Block[GameSetting.BLOCK_NUM_X, GameSetting.BLOCK_NUM_Y];
		for (int x = 0; x < GameSetting.BLOCK_NUM_X; x++)
			for (int y = 0; y < GameSetting.BLOCK_NUM_Y; y++)
			{
				GameObject go = new GameObject("block", typeof(SpriteRenderer));
				Block block = go.AddComponent<Block>();
				// A checkerboard of two colours holds no run at all.
				block.SetColorType((x + y) % 2 == 0 ? Block.COLOR_TYPE.BLUE : Block.COLOR_TYPE.GREEN);
				checker.blocks[x, y] = block;
			}
		// A straight run of three reds with a fourth red off its end, an L of three yellows (no
		// straight run), and three of a character in a row.
		for (int x = 0; x < 3; x++) checker.blocks[x, 0].SetColorType(Block.COLOR_TYPE.RED);
		checker.blocks[2, 1].SetColorType(Block.COLOR_TYPE.RED);
		checker.blocks[5, 4].SetColorType(Block.COLOR_TYPE.YELLOW);
		checker.blocks[4, 4].SetColorType(Block.COLOR_TYPE.YELLOW);
		checker.blocks[4, 5].SetColorType(Block.COLOR_TYPE.YELLOW);
		for (int x = 0; x < 3; x++) checker.blocks[x, 7].SetColorType(Block.COLOR_TYPE.CHAR_102);

		// From (0, 0) the row (0,0)-(2,0) is a straight run of three reds. The group then takes in
		// the red at (2, 1) off its end, which gives 4. Starting from (2, 0) gives the same group.
		Assert.Equal(4, checker.FirstStowge_CheckConnect(0, 0));
		Assert.Equal(4, checker.FirstStowge_CheckConnect(2, 0));
		// Through (2, 1) the only red line is (2,0)-(2,1), two long, because its other neighbours
		// are checkerboard blues. With no straight run of three it gives 0, even though it touches
		// the group of four.
		Assert.Equal(0, checker.FirstStowge_CheckConnect(2, 1));
		Assert.Equal(0, checker.FirstStowge_CheckConnect(4, 4));
		// Three character blocks in a row still give 0, so characters do not form a run here.
		Assert.Equal(0, checker.FirstStowge_CheckConnect(0, 7));
		Assert.Equal(0, checker.FirstStowge_CheckConnect(3, 3));
		// Object.Destroy only takes effect at the end of a frame, so a step follows. Later tests
		// in the collection then start without these blocks.
		foreach (Block b in checker.blocks) Object.Destroy(b.gameObject);
		Engine.Step(0.02f);
	}
}
