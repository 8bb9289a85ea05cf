/// <summary>
/// The kinds of level object that UndoManager saves in a snapshot and spawns again on undo.
/// </summary>
public enum LevelObjectType
{
	MoverYellow,
	MoverRed,
	MoverBlue,
	MoverPurple,
	Breaker,
	BreakerRed,
	Chocolate,
	CountdownLink,
	SnakeBlue,
	SnakeGreen,
	SectionSnakeGreen,
	SectionSnakeBlue,
	MoverVampire,
	MoverBat,
	MoverGhost
}
