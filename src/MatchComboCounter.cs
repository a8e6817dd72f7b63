/*
 * Displays the current match combo number with a material per combo level and removes itself with
 * a grow-and-fade when ended. UpdateCounter always sets the number but swaps materials and
 * restarts the loop animation only when the value changes; EndCounter schedules the exit tweens
 * and destruction.
 */
using System;
using UnityEngine;
using TMPro;
using DG.Tweening;

public class MatchComboCounter : MonoBehaviour {

    public TextMeshPro numberText;
	public TextMeshPro otherText;
	public Material comboX2Mat;
    public Material comboX3Mat;
    public Material comboX4Mat;
    public Material comboX5Mat;
    public Material comboX6Mat;
	public Animator animationController;
	
    private int previousCombo;

    public void UpdateCounter(int comboAmount) {
        numberText.text = comboAmount.ToString();
        if( previousCombo != comboAmount ) {
            // Values other than 3, 4 or 5 and up keep the x2 material.
            Material newMat = comboX2Mat;

            if( comboAmount == 3 ) {
                newMat = comboX3Mat;
            }
            else if( comboAmount == 4 ) {
                newMat = comboX4Mat;
            }
            else if( comboAmount >= 5 ) {
                // Instanced materials carry an " (Instance)" suffix, stripped here so the name
                // compares to comboX5Mat. From 5 upward materials alternate: 5 gets x5, 6 gets x6,
                // 7 gets x5 again.
                string previousMatName = numberText.fontMaterial.name;
                previousMatName = previousMatName.Replace( " (Instance)", string.Empty );
                if( previousMatName == comboX5Mat.name ) {
                    newMat = comboX6Mat;
                } else {
                    newMat = comboX5Mat;
                }
            }

            numberText.fontMaterial = newMat;
            otherText.fontMaterial = newMat;
            animationController.Play( "Combo_loop", -1, 0f );
        }

        previousCombo = comboAmount;
    }

    public void EndCounter() {
		// After a 1.5 s delay it grows to three times its size over 1.5 s while both texts fade
		// over 1.45 s; finishing the scale destroys the object.
		transform.DOScale( transform.localScale * 3f, 1.5f ).SetEase( Ease.OutCirc ).SetDelay( 1.5f ).OnComplete( OnMoveComplete );
		DOTween.ToAlpha( () => numberText.color, x => numberText.color = x, 0f, 1.45f ).SetEase(Ease.OutCirc).SetDelay( 1.5f );
        DOTween.ToAlpha( () => otherText.color, x => otherText.color = x, 0f, 1.45f ).SetEase(Ease.OutCirc).SetDelay( 1.5f );
    }
	
	private void OnMoveComplete() {
        Destroy(gameObject);
	}
}
