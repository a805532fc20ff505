using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using Xunit;

// Playing a level by pointer: the first start's board (level 101, a collect level with its scripted
// first chain), and free play on a level without a tutorial.
[Collection("Player state")]
public class BoardPlayTests : GameTest
{
	GameBoard board;

	public BoardPlayTests()
	{
		// The mobile start of a new player ends on the first level's board.
		TestGame.Start(Prefs);
		EngineHost.RunFrames(120);
		board = TestGame.Board;
	}

	int Score { get { return (int)typeof(GameBoard).GetField("score", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(board); } }

	static string Text(string path)
	{
		return TestGame.Text("NormalGame/BoardTopBar/" + path);
	}

	bool Filled()
	{
		return TestGame.All(board).TrueForAll(t => t.Object != null);
	}

	int Effects()
	{
		return TestGame.All(board).FindAll(t => t.Object.EffectType != MainObject.ObjectEffect.None).Count;
	}

	[Fact]
	public void FirstLevelsScriptedChainScoresCountsAMoveAndAdvancesTheGoal()
	{
		// The board is listed with each hex's piece at its place, inside the camera's view.
		string screen = EngineHost.Screen();
		foreach (MainTile t in TestGame.All(board)) {
			Vector3 p = TestGame.WorldPosition(board, t), s = Camera.main.WorldToScreenPoint(p);
			Assert.Contains(string.Format(CultureInfo.InvariantCulture, "Matchable{2}(Clone)/tileSprite ({0:0.##}, {1:0.##}) sprite: Matchable{2}", p.x, p.y, t.Param), screen);
			Assert.True(s.x > 0 && s.x < Screen.width && s.y > 0 && s.y < Screen.height);
		}
		int turns = int.Parse(Text("turnsText"));
		Assert.Equal("10", Text("Goals/Goal1/amountText"));

		TestGame.Drag(board, 2, 3, 3, 3, 4, 3);

		Assert.Equal(300, Score);
		Assert.Equal((turns - 1).ToString(), Text("turnsText"));
		Assert.Equal("7", Text("Goals/Goal1/amountText"));
		Assert.True(Filled());
	}

	[Fact]
	public void FreePlayRefusesAChainOfTwoAndGivesALongChainAnEffectPiece()
	{
		// A level without a tutorial, opened as the transition does; the seed fixes its colours.
		board = TestGame.Open(206, 120);
		string turns = Text("turnsText");

		List<MainTile> two = TestGame.Chain(board, 2);
		Assert.NotNull(two);
		MainObject first = two[0].Object;
		TestGame.Drag(board, two);
		Assert.Equal(0, Score);
		Assert.Equal(turns, Text("turnsText"));
		Assert.Same(first, two[0].Object);

		List<MainTile> chain = TestGame.Chain(board, 6);
		Assert.NotNull(chain);
		TestGame.Drag(board, chain);
		Assert.True(Score > 0);
		Assert.Equal((int.Parse(turns) - 1).ToString(), Text("turnsText"));
		Assert.True(Filled());
		Assert.Equal(1, Effects());
	}
}
