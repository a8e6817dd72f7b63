using System;
using UnityEngine;

/// <summary>
/// Puzzle mode's turn order. When the player's move has played out, the enemies take their turn
/// (onEnemyTurn); when they are done, the player's next turn begins (onPlayerTurn).
/// </summary>
public class TurnController : MonoBehaviour
{
    public static TurnController instance;

    public static bool isEnemyTurn;

    public event Action onPlayerTurn;
    public event Action onEnemyTurn;

    void Awake()
    {
        instance = this;
        isEnemyTurn = false;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// The player has moved. The enemies' turn follows, unless skipEnemyTurn gives the player the
    /// next turn straight away (an extra move).
    /// </summary>
    public static void PlayerTurnTaken(bool skipEnemyTurn)
    {
        if (skipEnemyTurn)
        {
            instance.StartPlayerTurn();
            return;
        }

        isEnemyTurn = true;
        if (instance.onEnemyTurn != null)
        {
            instance.onEnemyTurn();
        }
    }

    /// <summary>
    /// Ends the enemies' turn if one is running. With startPlayerTurn the player's turn begins;
    /// without, only the enemy turn is closed and whoever ends the turn later starts it.
    /// </summary>
    public static void EnemyTurnTaken(bool startPlayerTurn)
    {
        if (!isEnemyTurn)
        {
            return;
        }

        isEnemyTurn = false;
        if (startPlayerTurn)
        {
            instance.StartPlayerTurn();
        }
    }

    /// <summary>
    /// Ends the enemies' turn whatever state it is in and begins the player's.
    /// </summary>
    public static void ForceEnemyTurnTaken()
    {
        isEnemyTurn = false;
        instance.StartPlayerTurn();
    }

    private void StartPlayerTurn()
    {
        if (onPlayerTurn != null)
        {
            onPlayerTurn();
        }
    }
}
