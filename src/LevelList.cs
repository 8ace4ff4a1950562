/// <summary>
/// A ScrollableList holding LevelListItem entries, adding nothing of its own.
/// </summary>
public class LevelList : ScrollableList<LevelListItem> {
}
