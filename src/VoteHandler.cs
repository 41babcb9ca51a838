/*
 * Collects one vote per user for each rule and turns the result into a rule activation. Start
 * makes a VoteListing and a VoteCounterUIBox for every rule in WebControlUI.rules. AddVote moves a
 * user's vote, and OnProcessAllVotes activates the leader, clears all votes and restarts the
 * countdown, which Update runs down to zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class VoteHandler : MonoBehaviour
{
    public static VoteHandler instance;

    public bool shouldCountDown = false;

    public float countdownDuration = 30;
    public float countdownTimer = 0;

    public List<VoteListing> voteListings = new List<VoteListing>();

    public List<VoteCounterUIBox> voteCounterUIBoxes = new List<VoteCounterUIBox>();

    public Transform voteCounterPrefab;

    public List<float> voteCounterXCoords = new List<float>();
    public float voteCounterYSpacing = 2;
    public float voteCounterYStart = 4;

    void Awake() 
    {
        instance = this;
    }

    void Start()
    {
        // Listings are made up front, so every rule has one before its first vote.
        foreach(RuleListing rule in WebControlUI.instance.rules)
        {
            GetVoteListing(rule.identifier); 
        }



        for(int i = 0; i < WebControlUI.instance.rules.Count; i++)
        {

            string effectID = WebControlUI.instance.rules[i].identifier;

            Vector3 voteCounterLocation;
            // Boxes fill a grid row by row, one column per x coordinate. With three coordinates,
            // box 4 goes to column 1 at y = voteCounterYStart - voteCounterYSpacing.
            voteCounterLocation.x = voteCounterXCoords[i % voteCounterXCoords.Count];
            voteCounterLocation.y = voteCounterYStart - (voteCounterYSpacing * (i / voteCounterXCoords.Count));
            voteCounterLocation.z = 0;
            
            Transform newVoteCounter = Instantiate(voteCounterPrefab);
            newVoteCounter.position = voteCounterLocation;
            VoteCounterUIBox newVoteCounterUIBox = newVoteCounter.GetComponent<VoteCounterUIBox>();
            // Set right after Instantiate, before the box's Start runs and looks up its rule.
            newVoteCounterUIBox.effectID = effectID;

            voteCounterUIBoxes.Add(newVoteCounterUIBox);
        }


    }

    void Update()
    {
        if(shouldCountDown)
        {
            countdownTimer -= Time.deltaTime;
            // The timer stops at zero, but shouldCountDown stays true.
            if(countdownTimer < 0)
            {
                countdownTimer = 0;
            }
        }
    }


    /// <summary>
    /// Only a strictly higher score replaces the leader, so among tied listings the first one
    /// visited in MathExtra.ShuffledIndexList order wins. Null is returned when no listing has a
    /// vote.
    /// </summary>
    public VoteListing GetMostPopular()
    {
        List<int> randomIndices = MathExtra.ShuffledIndexList(voteListings.Count);

        int highestVoteCount = 0;
        VoteListing mostVotedFor = null;

        for(int i = 0; i < randomIndices.Count; i++)
        {
            VoteListing voteListing = voteListings[randomIndices[i]];
            if(voteListing.GetScore() > highestVoteCount)
            {
                highestVoteCount = voteListing.GetScore();
                mostVotedFor = voteListing;
            }
        }

        return mostVotedFor;
    }

    public void OnProcessAllVotes()
    {
        VoteListing mostVotedFor = GetMostPopular();
        if(mostVotedFor != null)
        {
            WebControlUI.instance.ActivateRule(mostVotedFor.ruleId, "The audience");
        }

        ClearAllVotes();

        shouldCountDown = true;
        countdownTimer = countdownDuration;
    }

    public void ClearAllVotes()
    {
        foreach(VoteListing voteListing in voteListings)
        {
            voteListing.userIds.Clear();
        }
    }

    /// <summary>
    /// Removing the user from every listing first keeps at most one vote per user, so a repeat vote
    /// moves it; all votes with an empty userId share one slot.
    /// </summary>
    public void AddVote(string userId, string ruleId)
    {
        foreach(VoteListing voteListing in voteListings)
        {
            voteListing.RemoveUser(userId);
        }

        GetVoteListing(ruleId).userIds.Add(userId);
    }

    public VoteListing GetVoteListing(string ruleId)
    {
        foreach(VoteListing voteListing in voteListings)
        {
            if(voteListing.ruleId == ruleId)
            {
                return voteListing;
            }
        }

        VoteListing newVoteListing = new VoteListing();
        newVoteListing.ruleId = ruleId;
        voteListings.Add(newVoteListing);

        return newVoteListing;
    }

}
