/*
 * Tile effector that, once attached to a box group, detonates any bomb touching it and passes
 * every other actor's object to that group; it draws nothing, so both sorting calls do nothing.
 */
using UnityEngine;

public class ElectricTile : TileEffector 
{
    public ElectricBoxGroup boxParent;

    public Direction direction;

    public override void AffectActor(Actor actor)
    {
        if (boxParent != null)
        {
            if (actor as Bomb != null)
            {
                ((Bomb)actor).Detonate();
            }
            else
            {
                boxParent.OnCollisionWithObj(actor.gameObject);
            }
        }
    }

    public override void SetSortingLayer(string sortingLayerName)
    {
    }

    public override void SetSortingOrder(int sortingOrder)
    {
    }
}
