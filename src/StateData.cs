/// <summary>
/// Base for the serialized settings a state is built with (for example BigBuddyIdlePuzzleData),
/// so an actor's inspector can hold them.
/// </summary>
[System.Serializable]
public class StateData
{
}
