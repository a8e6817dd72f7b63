/*
 * Holds an Animator reference for a check mark and has no behaviour.
 */
using UnityEngine;

public class CheckMark : MonoBehaviour
{
	public Animator animator;
}
