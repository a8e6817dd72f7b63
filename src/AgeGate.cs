/*
 * Asks a random question and builds the answer one digit at a time from keypad button handlers.
 * Each press shows the question with the typed digits and compares them to the answer at the same
 * index, so the questions and answers lists must line up. A match hides the panel and opens
 * episodes or more games on TitleScreenController, depending on episodesCheck. A miss at two or
 * more digits shakes the panel and picks a new question.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
public class AgeGate : MonoBehaviour {
    public TextMeshPro headerText;
    public TextMeshPro questionText;
    
    public List<string> questions = new List<string>();
    public List<string> answers = new List<string>();
    
    public string questionString;
    public string answerString;
    
    private int randomChosen;
    public bool episodesCheck = false;
    // Use this for initialization
    void OnEnable(){
        RandomizeQuestion();
    }

    private void RandomizeQuestion(){
        // Integer Random.Range excludes the upper bound, so the index runs from 0 to Count-1.
        randomChosen = Random.Range(0, questions.Count);
        questionString = questions[randomChosen] + " = ";
        questionText.text = questionString;
        answerString = string.Empty;
    }
    IEnumerator DelayDisable() {
        // Waiting for the end of the frame lets Correct make its TitleScreenController call before
        // this object goes inactive.
        yield return new WaitForEndOfFrame();
        this.gameObject.SetActive(false);
    }
    private void Correct() {
        StartCoroutine("DelayDisable");

        if (episodesCheck)
        {
            TitleScreenController.instance.ShowEpisodes();
        } else
        {
            TitleScreenController.instance.ShowMoreGames();
        }

    }
    private void InCorrect() {
        // Shakes only horizontally, up to 50 units, for 0.3 seconds.
        transform.DOShakePosition(0.3f, new Vector3(50, 0, 0), 100, 100, false);
        
        RandomizeQuestion();
    }

    private void CheckAnswer() {
        questionText.text = questionString + answerString ;
        // For example, with the answer "12", typing "1" keeps waiting and "12" passes. Typing "13"
        // reaches two digits without a match, so it fails.
        if (answerString.Equals(answers[randomChosen])) { 
            Correct();
        } else if (answerString.Length >= 2) { 
            InCorrect();
        }
    }
    private void OnClickButton1() {
        answerString = answerString + "1";
        CheckAnswer();
    }
    private void OnClickButton2(){
        answerString = answerString + "2";
        CheckAnswer();
    }
    private void OnClickButton3(){
        answerString = answerString + "3";
        CheckAnswer();
    }
    private void OnClickButton4(){
        answerString = answerString + "4";
        CheckAnswer();
    }
    private void OnClickButton5(){
        answerString = answerString + "5";
        CheckAnswer();
    }
    private void OnClickButton6(){
        answerString = answerString + "6";
        CheckAnswer();
    }
    private void OnClickButton7(){
        answerString = answerString + "7";
        CheckAnswer();
    }
    private void OnClickButton8(){
        answerString = answerString + "8";
        CheckAnswer();
    }
    private void OnClickButton9(){
        answerString = answerString + "9";
        CheckAnswer();
    }
    private void OnClickButton0(){
        answerString = answerString + "0";
        CheckAnswer();
    }
    // # Buttons
    // ## Util
    private void OnClickClear(){
        answerString = string.Empty;
        // Redraws the bare question. An empty answer never reaches two digits, so it cannot fail.
        CheckAnswer();
    }
    private void OnClickClose(){
        // Closes without calling TitleScreenController. Reopening the panel runs OnEnable, which
        // picks a fresh question.
        this.gameObject.SetActive(false);
    }
}
