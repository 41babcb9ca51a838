/*
 * Shows one rule's sprite and its live vote count; effectID must be set before Start, as
 * VoteHandler does right after instantiating the box.
 */
using UnityEngine;

public class VoteCounterUIBox : MonoBehaviour
{
    public string effectID;
    public SpriteRenderer spriteRenderer;

    public TextMesh _textMesh;

    RuleListing ruleListing;
    VoteListing voteListing;

    void Start()
    {
        ruleListing = WebControlUI.instance.GetRule(effectID);
        voteListing = VoteHandler.instance.GetVoteListing(effectID);


        if(ruleListing != null)
        {
            if(ruleListing.sprite != null)
            {
                spriteRenderer.sprite = ruleListing.sprite;
            }
        }
    }

    void Update()
    {
        // GetVoteListing creates a listing for an unknown id, so voteListing is never null here.
        _textMesh.text = voteListing.GetScore().ToString();
    }

}
