/*
 * Checks that a hint spawns only on its first try and saves its shown flag. The assembly attribute
 * runs tests one at a time, since they all share the static host and PlayerPrefs.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SpawnHintTests
{
	public SpawnHintTests()
	{
		Host.Reset();
		PlayerPrefs.DeleteAll();
	}

	[Fact]
	public void TheHintIsSpawnedTheFirstTimeOnly()
	{
		var bar = new GameObject("HUD");
		var button = LevelSelectScene.Make("UndoButton", LevelSelectScene.Make("Bar", bar.transform).transform);
		var hint = button.AddComponent<SpawnHint>();
		hint.playerPrefsString = "UndoHintShown";
		hint.hintObject = Host.Prefab("Hint");
		Host.Frame();

		hint.TrySpawnHint();
		hint.TrySpawnHint();
		Host.Frame();

		// The bar's children minus the undo button itself leave exactly one hint.
		Assert.Equal(1, bar.transform.childCount - 1);
		Assert.Equal("Hint(Clone)", bar.transform.FindChild("Hint(Clone)").name);
		Assert.True(PlayerPrefsX.GetBool("UndoHintShown"));
	}
}
