/*
 * Fits a TextMesh's words inside the dims box. It tries every way to break them into up to
 * maxLines lines and scales each candidate uniformly to the largest size that fits. It keeps the
 * candidate with the largest scale. ScaleText both measures and applies, so the mesh text and
 * scale change during the search and the winner is applied last.
 */
using System.Collections.Generic;
using UnityEngine;

public class FitTextToDims : MonoBehaviour
{
    public Vector2 dims;
    public TextMesh textMesh;
    public int maxLines = 3;
    /// <summary>
    /// Zero or less means no cap; a positive value limits how large ScaleText may grow the text.
    /// </summary>
    public float maxScale = 0.0f;

    // Start is called before the first frame update
    void Start()
    {
        if (textMesh == null)
        {
            textMesh = GetComponent<TextMesh>();
        }
        FitText();
    }

    public void FitText()
    {

        // With maxLines 1 only the original text is a candidate. Empty text with maxLines above 1
        // yields no candidates, so the unscaled original is kept.
        List<List<string>> allLinePermutations = AllWaysToSplitText(textMesh.text, maxLines);

        TextScalePair bestPair = new TextScalePair();
        bestPair.scale = 0.0f;
        bestPair.text = textMesh.text;

        allLinePermutations.Reverse();

        foreach (List<string> permutedLines in allLinePermutations)
        {
            string text = string.Join("\n", permutedLines);
            TextScalePair candidatePair = ScaleText(text);
            // Only a strictly larger scale replaces the best, so among equal scales the first in
            // the reversed order wins.
            if (candidatePair.scale > bestPair.scale)
            {
                bestPair = candidatePair;
            }


        }

        // Every candidate rewrote the mesh, so the winner has to be applied again.
        ScaleText(bestPair.text);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Each round splits only the first line of every option at each word boundary and keeps its
    /// later lines. Example: "a b c" with two lines gives ["a","b c"], ["a b","c"] and ["a b c"].
    /// Later rounds can repeat an arrangement.
    /// </summary>
    public List<List<string>> AllWaysToSplitText(string source, int _maxLines)
    {
        List<List<string>> output = new List<List<string>>();

        List<string> startingListTemp = new List<string>();
        startingListTemp.Add(source);
        output.Add(startingListTemp);


        for (int lineCountTweak = 0; lineCountTweak < _maxLines - 1; lineCountTweak++)
        {
            List<List<string>> old = new List<List<string>>();
            foreach (List<string> list in output)
            {
                old.Add(list);
            }
            output.Clear();
            foreach (List<string> list in old)
            {
                List<List<string>> options = AllWaysToSplitTextInTwo(list[0]);
                foreach (List<string> option in options)
                {
                    List<string> combinedOption = new List<string>();
                    foreach (string s in option)
                    {
                        combinedOption.Add(s);
                    }
                    for (int k = 1; k < list.Count; k++)
                    {
                        combinedOption.Add(list[k]);
                    }
                    output.Add(combinedOption);
                }
            }
        }

        return output;
    }

    public List<List<string>> AllWaysToSplitTextInTwo(string source)
    {
        // Words are rejoined with single spaces, so runs of spaces collapse. The last split point
        // leaves the second half empty, which keeps the unsplit line as an option.
        string[] split = source.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
        List<List<string>> output = new List<List<string>>();

        for (int i = 0; i < split.Length; i++)
        {
            string outputA = "";
            for (int k = 0; k <= i; k++)
            {
                if (outputA.Length > 0)
                {
                    outputA += " ";
                }
                outputA += split[k];
            }

            string outputB = "";
            for (int m = i + 1; m < split.Length; m++)
            {
                if (outputB.Length > 0)
                {
                    outputB += " ";
                }
                outputB += split[m];
            }

            List<string> outputList = new List<string>();
            outputList.Add(outputA);
            if (outputB.Length > 0)
            {
                outputList.Add(outputB);
            }

            output.Add(outputList);

        }
        return output;
    }

    public TextScalePair ScaleText(string source)
    {
        textMesh.text = source;
        // Measuring at unit scale turns the ratios directly into scale factors. Example: dims
        // (4,1) and bounds (8,0.5) give 0.5 and 2, and the smaller value 0.5 makes both sides fit.
        textMesh.transform.localScale = Vector3.one;
        Vector2 bounds = textMesh.GetComponent<Renderer>().bounds.size;
        float diffX = dims.x / bounds.x;
        float diffY = dims.y / bounds.y;
        float minDiff = Mathf.Min(diffX, diffY);
        if (maxScale > 0.0f && minDiff > maxScale)
        {
            minDiff = maxScale;
        }

        textMesh.transform.localScale = new Vector3(minDiff, minDiff, 1.0f);


        TextScalePair newPair = new TextScalePair();
        newPair.text = source;
        newPair.scale = minDiff;

        return newPair;
    }
}

[System.Serializable]
public class TextScalePair
{
    public string text;
    public float scale = 0.0f;
}
[System.Serializable]
public class StringPair
{
    public string first;
    public string second;
}
