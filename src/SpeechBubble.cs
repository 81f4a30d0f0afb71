/*
 * Shows queued texts one at a time above a character. ShowText queues a text and starts it at once
 * if nothing is showing. While a text shows, currentDuration is above zero and FixedUpdate counts
 * it down. At zero, the next text is dequeued, or the bubble hides when the queue is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class SpeechBubble : MonoBehaviour
{
    [SerializeField]
    private int maxCharsPerRow = 10;
    [SerializeField]
    private bool acceptOneWordOverflow = true;
    [SerializeField]
    private float minShowDuration = 3f;
    [SerializeField]
    private float maxShowDuration = 7f;

    [SerializeField]
    private TextMeshProUGUI text;

    private Queue<string> textsToShow = new Queue<string>();
    private float currentDuration = 0;

    private void Start(){
        // Hidden at start unless ShowText has already queued or shown a text.
        gameObject.SetActive(textsToShow.Count > 0 || currentDuration > 0);
    }

    public void ShowText(string text){
        if(string.IsNullOrEmpty(text)) return;
        // While busy, the text only waits in the queue; when idle, it is queued and shown right
        // away.
        if(textsToShow.Count > 0 || currentDuration > 0){
            textsToShow.Enqueue(text);
        }
        else{
            textsToShow.Enqueue(text);
            GetNextTextFromQueue();
        }
    }

    private void FixedUpdate() {
        if (currentDuration > 0){
            // Clamping at 0 lets the equality check below fire exactly once.
            currentDuration = Mathf.Max(currentDuration - Time.fixedDeltaTime, 0);
            if (currentDuration == 0){
                GetNextTextFromQueue();
            }
        }
    }

    private void GetNextTextFromQueue(){
        if (textsToShow.Count > 0){
            int rows;
            var newText = TransformText(textsToShow.Dequeue(), out rows);
            this.text.SetText(newText);
            // Width is 50 plus 9 per average characters per row; height is 60 plus 18 per row.
            // "hello world foo" becomes "hello world\nfoo": 15 characters over 2 rows gives 113 by
            // 96.
            GetComponent<RectTransform>().sizeDelta = new Vector2(50 + (newText.Length / rows) * 9, 60 + rows * 18);
            // Allows 0.6 s per character, kept between the min and max; 8 characters give 4.8 s,
            // and 15 give 9 s, capped at 7.
            currentDuration = Mathf.Min(maxShowDuration, Mathf.Max(minShowDuration, newText.Length * 0.6f));
            gameObject.SetActive(true);
        }
        else{
            currentDuration = 0;
            gameObject.SetActive(false);
        }
    }

    private string TransformText(string text, out int rows){
        string res = "";
        rows = 1;

        var words = text.Split(' ');
        // A single word is cut into chunks of maxCharsPerRow; 23 characters with a limit of 10
        // give rows of 10, 10 and 3.
        if (words.Length == 1){
            rows = Mathf.Max(1, (text.Length + maxCharsPerRow - 1) / maxCharsPerRow);
            int lastRowCharCount = text.Length - (rows - 1) * maxCharsPerRow;
            for (int i = 0; i < rows - 1; i++){
                res += text.Substring(i * maxCharsPerRow, maxCharsPerRow) + "\n";
            }
            if (lastRowCharCount > 0) res += text.Substring(text.Length - lastRowCharCount, lastRowCharCount);

            return res;
        }

        // A row breaks before a word only once the row has reached maxCharsPerRow, so a row can
        // overrun the limit by one word.
        if(acceptOneWordOverflow){
            rows = 1;
            int curCharCount = 0;
            foreach (var word in words){
                if (curCharCount < maxCharsPerRow){
                    if (curCharCount > 0) res += " ";
                }
                else{
                    res += "\n";
                    curCharCount = 0;
                    rows++;
                }
                curCharCount += word.Length;
                res += word;
            }
        }

        // Strips a trailing space left by an empty last word; "hi " splits into "hi" and "",
        // giving "hi " before trimming.
        res = res.TrimEnd(' ', '\n');

        return res;
    }
}
