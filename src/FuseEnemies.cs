/*
 * Groups same-colored enemies on the puzzle grid into fuse groups and later breaks those groups
 * apart again. GetFuseGroups scans the grid, builds a candidate group around each enemy with
 * CheckForFuseGroupNearTarget, and strips out members already claimed by earlier groups. The
 * resulting list of groups is the shared state the other methods take. A giant enemy is tied to a
 * group through one fused core member. The defuse and cleanup methods find a group's giant through
 * that core, and the replace method edits member slots in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class FuseEnemies
{
    private static Vector2 gridSize; // The x and y of the puzzle mode grid
    private static Vector2 testSize = new Vector2(3, 3);
    private static int xIterations;
    private static int yIterations;
    /// <summary>
    /// Scans columns, then rows, of the initial grid area, and each enemy it finds seeds a
    /// candidate group. With the defaults (minimum 4, maximum 1) only the first candidate of 4 or
    /// more members is kept, although scanning goes on. Members already in an accepted group are
    /// stripped from later candidates, so overlapping candidates shrink and often fall below the
    /// minimum.
    /// </summary>
    public static List<List<GameGridObject>> GetFuseGroups(int minFuseGroupSize = 4, int maxFusedGroups = 1)
    {
        xIterations = (int)GameGrid.instance.grid.size.x / (int)testSize.x;
        yIterations = (int)GameGrid.instance.grid.size.y / (int)testSize.y;

        //First get all groups of adject fuse brothers
        List<List<GameGridObject>> fuseGroups = new List<List<GameGridObject>>();

        for (int x = 0; x < GameGrid.instance.initialColumns; x++)
        {
            for (int y = 0; y < GameGrid.instance.initialRows; y++)
            {
                var checkPos = new Point(x, y);

                GameGridObject gridObj = GameGrid.instance.GetObjectAtGridPosition(checkPos);
                if (gridObj != null)
                {
                    EnemyActor enemy = gridObj.GetComponent<EnemyActor>();

                    if (enemy != null)
                    {
                        List<GameGridObject> fuseGroup = CheckForFuseGroupNearTarget(gridObj);
                        // The list is trimmed in place, so only members not yet in any accepted
                        // group count toward minFuseGroupSize.
                        fuseGroup = RemoveConflictsBetweenFuseGroups(fuseGroups, fuseGroup);

                        if (fuseGroup.Count >= minFuseGroupSize && fuseGroups.Count < maxFusedGroups)
                        {
                            fuseGroups.Add(fuseGroup);
                        }
                    }
                }
            }
        }

        return fuseGroups;
    }

    /// <summary>
    /// Collects each enemy in the square of side 2*searchRadius+1 around the origin (5x5 by
    /// default) that is past its spawn states, allowed to fuse and of the origin's colorType. The
    /// origin is tested like any other cell, so it is in the group only if it passes the same
    /// checks.
    /// </summary>
    private static List<GameGridObject> CheckForFuseGroupNearTarget(GameGridObject originGridObj, int searchRadius = 2)
    {
        List<GameGridObject> fuseGroup = new List<GameGridObject>();

        EnemyActor originEnemyActor = originGridObj.GetComponent<EnemyActor>();

        //find all enemies that are close to the specified group
        for (int gatherX = originGridObj.gridPosition.x - searchRadius; gatherX <= originGridObj.gridPosition.x + searchRadius; ++gatherX)
        {
            for (int gatherY = originGridObj.gridPosition.y - searchRadius; gatherY <= originGridObj.gridPosition.y + searchRadius; ++gatherY)
            {
                var checkPos = new Point(gatherX, gatherY);

                GameGridObject gridObj = GameGrid.instance.GetObjectAtGridPosition(checkPos);
                if (gridObj != null)
                {
                    EnemyActor enemy = gridObj.GetComponent<EnemyActor>();

                    if (enemy != null)
                    {
                        // An enemy is left out while its puzzle state machine is in SPAWN or
                        // SPAWN_IN, or while its behavior state machine runs a Spawn behavior.
                        if (enemy.puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN && enemy.puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN_IN
                            && (enemy.stateMachine.CurrentActiveBehavior == null || enemy.stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn) // Can't fuse if has just spawned
                            && enemy.AllowedToFuse && enemy.colorType == originEnemyActor.colorType)
                        {
                            fuseGroup.Add(gridObj);
                        }
                    }
                }
            }
        }
        return fuseGroup;
    }

    // Remove enemies from the FuseGroupToCheck list if they are  in other already created fuse groups
    private static List<GameGridObject> RemoveConflictsBetweenFuseGroups(List<List<GameGridObject>> fuseGroups, List<GameGridObject> fuseGroupToCheck)
    {
        // Changes and returns the same list instance that was passed in; members are compared by
        // reference, and the earlier groups are not changed.
        foreach (List<GameGridObject> fg in fuseGroups)
        {
            foreach (GameGridObject gg in fg)
            {
                if (fuseGroupToCheck.Contains(gg))
                {
                    fuseGroupToCheck.Remove(gg);
                }
            }
        }

        return fuseGroupToCheck;
    }

    /// <summary>
    /// Clears the fuse-target state of each member flagged IsFused; members that have no EnemyActor
    /// or are not fused are skipped.
    /// </summary>
    public static void SetFuseTargetsToUnfused(List<List<GameGridObject>> fusedEnemyLists)
    {
        foreach (List<GameGridObject> fuseGroup in fusedEnemyLists)
        {
            foreach (GameGridObject gridObject in fuseGroup)
            {
                EnemyActor enemy = gridObject.GetComponent<EnemyActor>();
                if (enemy != null && enemy.IsFused)
                {
                    enemy.RemoveAsFuseTarget();
                }
            }
        }
    }

    /// <summary>
    /// For each group, takes the grid position of the core's giant enemy as a reference. It sends
    /// one eye cube spawner per member from there to a random empty cell near it. Finally it pools
    /// every giant enemy and empties bigEnemyList.
    /// </summary>
    public static void DefuseAndPositionIndividualsOnGrid(List<List<GameGridObject>> fusedEnemyLists, List<GameGridObject> bigEnemyList)
    {
        foreach (List<GameGridObject> fuseGroup in fusedEnemyLists)
        {
            // Grid position ref is the position of the giant enemy
            Point gridPosRef = new Point(0, 0);
            // If no fused member has a matching giant, the reference stays at (0, 0) and the
            // spawners launch from that cell.
            foreach (GameGridObject fuseMemberObject in fuseGroup)
            {
                if (fuseMemberObject.GetComponent<EnemyActor>().IsFused)
                {
                    GameGridObject giantEnemy = bigEnemyList.Find(x => x.GetComponent<GiantEnemyActor>().ConnectedCoreEnemy == fuseMemberObject);
                    if (giantEnemy != null)
                    {
                        gridPosRef = GameGrid.instance.grid.WorldToGridPosition(giantEnemy.transform.position);
                        break;
                    }
                }
            }

            // Reset for each group, so the staggered delays start over for every group.
            float delayTime = 0;


            foreach (GameGridObject fuseMemberObject in fuseGroup)
            {
                int searchRadius = 0;
                List<Point> availableGridSpots = new List<Point>();
                bool spotsFound = false;
                // Grows a square one ring at a time around the reference until it holds at least
                // one in-bounds empty cell other than the reference itself; every empty cell in
                // that square becomes a candidate. Example: if all 8 cells at radius 1 are filled,
                // radius 2 scans the 5x5 square and offers its empty cells.
                while (!spotsFound)
                {
                    searchRadius += 1;
                    for (int x = gridPosRef.x - searchRadius; x <= gridPosRef.x + searchRadius; x++)
                    {
                        for (int y = gridPosRef.y - searchRadius; y <= gridPosRef.y + searchRadius; y++)
                        {
                            Point posToCheck = new Point(x, y);
                            if (posToCheck != gridPosRef && GameGrid.instance.IsGridPositionInBounds(posToCheck))
                            {
                                if (GameGrid.instance.GetObjectAtGridPosition(posToCheck) == null)
                                {
                                    if (!availableGridSpots.Contains(posToCheck))
                                    {
                                        availableGridSpots.Add(posToCheck);
                                        spotsFound = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // The spawner is added to the grid at the chosen cell before the next member's
                // search begins.
                Point targetGridSpot = availableGridSpots[UnityEngine.Random.Range(0, availableGridSpots.Count)];
                // Members get delays of 0.05, 0.10, 0.15 and so on; from the eighth member on, the
                // delay stays at the 0.4 cap.
                delayTime += 0.05f;
                delayTime = Mathf.Clamp(delayTime, 0, 0.4f);
                // Every spawner starts at the giant's world position. Purple and both orange types
                // recolor it; other types keep the prefab's color.
                var eyeCubeSpawner = ObjectPool.GetObjectFromResource("Prefabs/FX/EyeCubeSpawner", GameGrid.instance.grid.GridToWorldPosition(gridPosRef),true);
                if (fuseMemberObject.GetComponent<EnemyActor>().enemyType == EnemyType.Purple)
                    eyeCubeSpawner.GetComponent<EyeCubeSpawner>().UpdateToColorType(EyeCube.Type.Purple);
                if (fuseMemberObject.GetComponent<EnemyActor>().enemyType == EnemyType.Orange || fuseMemberObject.GetComponent<EnemyActor>().enemyType == EnemyType.OrangeTurtleHelmet)
                    eyeCubeSpawner.GetComponent<EyeCubeSpawner>().UpdateToColorType(EyeCube.Type.Orange);
                eyeCubeSpawner.GetComponent<EyeCubeSpawner>().Initialize(targetGridSpot, fuseMemberObject.GetComponent<EnemyActor>().enemyType, delayTime);
                PuzzleModeController.instance.AddGameGridObject(eyeCubeSpawner.GetComponent<GameGridObject>(), targetGridSpot.y, targetGridSpot.x, false, false);

            }
        }

        // Runs backwards so that RemoveAt does not shift entries still to be visited. Every giant
        // in the list is removed from the grid and the spawner registry and then pooled, whether
        // or not it was matched to a group, leaving the caller's list empty.
        for (int i2 = bigEnemyList.Count - 1; i2 >= 0; i2--)
        {
            PuzzleModeController.instance.RemoveGameGridObject(bigEnemyList[i2]);
            SpawnerManager.RemoveEnemy(bigEnemyList[i2].gameObject);
            ObjectPool.PoolObject(bigEnemyList[i2].gameObject);
            bigEnemyList.RemoveAt(i2);
        }
    }

    /// <summary>
    /// Walks the groups backwards so that RemoveAt(i) is safe. A group breaks when a member slot is
    /// null (Unity's == also treats destroyed objects as null), when a member's Health reports it
    /// dead, or when the giant tied to its fused core is dead. Members without Health count as
    /// alive, and a core with no matching giant leaves the group intact. A broken group has every
    /// remaining enemy force-killed, even living ones, and is then dropped.
    /// </summary>
    public static void DestroyGroupsWithMissingMembers(List<List<GameGridObject>> fusedEnemyLists, List<GameGridObject> bigEnemyList)
    {
        //Delete matches where one or more is missing
        for (int i = fusedEnemyLists.Count - 1; i >= 0; i--)
        {
            bool groupIsIntact = true;
            GameGridObject coreEnemy = null;
            for (int i2 = 0; i2 < fusedEnemyLists[i].Count; i2++)
            {
                if (fusedEnemyLists[i][i2] == null)
                {
                    groupIsIntact = false;
                    Debug.Log("groupIsIntact false 1");
                    break;
                }
                else
                {
                    var enemyHealth = fusedEnemyLists[i][i2].GetComponent<Health>();
                    if ((enemyHealth != null && !enemyHealth.IsAlive))
                    {

                        groupIsIntact = false;
                        Debug.Log("groupIsIntact false 2");

                        break;
                    }
                }

                //And see if there is a core enemy it
                if (fusedEnemyLists[i][i2].GetComponent<EnemyActor>().IsFused)
                {
                    // If several members are fused, the last one in the list becomes the core.
                    coreEnemy = fusedEnemyLists[i][i2];
                }
            }

            if (groupIsIntact && coreEnemy != null)
            {
                //Then, see if the core is alive
                foreach (GameGridObject gg in bigEnemyList)
                {
                    // Only the first giant tied to the core is checked; the break ends the search
                    // whether that giant is alive or not.
                    if (gg.GetComponent<GiantEnemyActor>().ConnectedCoreEnemy == coreEnemy)
                    {
                        if (!gg.GetComponent<Health>().IsAlive)
                        {
                            groupIsIntact = false;
                            Debug.Log("groupIsIntact false 3");
                        }

                        break;
                    }
                }
            }
            if (!groupIsIntact)
            {
                for (int i2 = fusedEnemyLists[i].Count - 1; i2 >= 0; i2--)
                {
                    if (fusedEnemyLists[i][i2] != null)
                    {
                        //remove empty + destroy, delete both objects or one
                        EnemyActor ea = fusedEnemyLists[i][i2].GetComponent<EnemyActor>();
                        if (ea != null)
                        {
                            ea.ForceDie();
                        }
                    }
                }

                fusedEnemyLists.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Replaces every occurrence of old, in every group, with replacement in the same slot, so
    /// group size and order stay the same.
    /// </summary>
    public static void ReplaceEnemyWithOtherEnemy(List<List<GameGridObject>> fusedEnemyLists, GameGridObject old, GameGridObject replacement)
    {
        for (int i = 0; i < fusedEnemyLists.Count; i++)
        {
            for (int i2 = 0; i2 < fusedEnemyLists[i].Count; i2++)
            {
                if (fusedEnemyLists[i][i2] == old)
                {
                    fusedEnemyLists[i][i2] = replacement;
                }
            }
        }
    }
}
