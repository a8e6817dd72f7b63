using UnityEngine;

//an abstract "sortable" class, really only used by tile effectors.
public abstract class TileEffector : MonoBehaviour, ISortable
{
    public abstract void AffectActor(Actor actor);

    public abstract void SetSortingLayer(string sortingLayerName);
    public abstract void SetSortingOrder(int sortingOrder);
}
