/*
 * Unity component that, on Awake, fills an unassigned ppGirl from this GameObject's own PPGirl.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class PPGirlAI:MonoBehaviour {
    public PPGirl ppGirl;
    public PPGirlController ppGirlController;
    GameModeManager gameModeManager;

    void Awake () {
        if (ppGirl == null) {
            ppGirl = GetComponent<PPGirl> ();
        }
    }
}
