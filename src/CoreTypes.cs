/// <summary>
/// Declares the game mode, a serializable layer holder, pooling and sorting interfaces, and
/// self-destruct kinds.
/// </summary>
public enum GameMode
{
    Action,
    Puzzle,
}

[System.Serializable]
public struct GameObjectData
{
    public int layer;
}

public interface IPoolable
{
    void ResetObject();
}

public interface ISortable
{
    void SetSortingOrder(int sortingOrder);
}

public enum SelfDestructType
{
    Null,
    Destroy,
    Disable,
    Pool,
}
