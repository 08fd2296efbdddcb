using System;
using System.Collections.Generic;
using Steamworks;
using Steamworks.Ugc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tracks the current user's vote on Workshop items and corrects the displayed like/dislike counts
/// for votes cast this session, since the counts on an already-fetched Item stay stale.
/// </summary>
public class WorkshopVoteButton : MonoBehaviour
{
    /// <summary>
    /// Holds the vote each item had when first fetched this session. The first recorded value wins,
    /// so later refetches never overwrite the baseline that the changes are measured against.
    /// </summary>
    public Dictionary<ulong, WorkshopVote> initialWorkshopVotes = new Dictionary<ulong, WorkshopVote>();
    /// <summary>
    /// Holds the last click per item relative to its initial vote. It only gets an entry if the
    /// initial vote was fetched before the click.
    /// </summary>
    public Dictionary<ulong, WorkshopVoteChange> workshopVoteChanges = new Dictionary<ulong, WorkshopVoteChange>();

    [SerializeField]
    private Item CurrentItem;
    [SerializeField] //serialized for debugging purposes
    private ulong CurrentItemID;
    
    public Animator UpVoteAnimator;
    public Animator DownVoteAnimator;

    public RawImage UpVoteImage;
    public RawImage DownVoteImage;

    public Color Color_UpNeutral;
    public Color Color_UpClicked;

    public Color Color_DownNeutral;
    public Color Color_DownClicked;

    public TextMeshProUGUI UpVotesText;
    public TextMeshProUGUI DownVotesText;

    private bool buttonsInteractable = false;
    

    public void InitForItem(Item item)
    {
        // Re-opening the same item keeps the existing state and only re-enables the buttons.
        // OnDisable clears the ID on desktop so the next open forces a fresh fetch there.
        if (item.Id.Value == CurrentItemID) // no need to refetch data 
        {
            buttonsInteractable = true;
            return; 
        }
        CurrentItem = item;
        CurrentItemID = item.Id.Value;
        // Clicks are ignored until the user's vote has been fetched, so a click can't be compared
        // against an unknown initial vote.
        buttonsInteractable = false;
        
        // since this seemingly unrelated vote button needs to check if the player voted up/down the item
        // this requires fetching more data from steam that isnt actually downloaded when the item is fetched without being "downloaded"
        getVoteForCurrentItem();
    }

    /// <summary>
    /// This is async void, so exceptions never reach the caller. The catch below swallows them, and
    /// the buttons are re-enabled whether or not the fetch succeeded.
    /// </summary>
    private async void getVoteForCurrentItem()
    {
        try
        {
            setStateNeutral();
            // Captures the ID before awaiting. If another item was opened meanwhile, the result is
            // dropped instead of being applied to the wrong item.
            ulong startedForItemID = CurrentItem.Id.Value;
            UserItemVote? result = await CurrentItem.GetUserVote(); // this (steams API) is seems to be depending on other changes to the item
                                                                    // meaning checking between when the request was fired and when it is fetched if the current item is still the same
                                                                    // would be a bit excessive. Instead we compare if the request was made for the same item as where the function was called with
            if (result is UserItemVote vote)
            {
                if (startedForItemID == CurrentItemID) //since this function is a suspending async function its possible for other requests to come through before this finished
                {
                    if (vote.VotedUp)
                    {
                        setStateUpVoted();
                        if (!initialWorkshopVotes.ContainsKey(startedForItemID))
                        {
                            initialWorkshopVotes.Add(startedForItemID, WorkshopVote.Up); // this item has been voted up
                        }
                    }
                    else if (vote.VotedDown)
                    {
                        setStateDownVoted();
                        if (!initialWorkshopVotes.ContainsKey(startedForItemID))
                        {
                            initialWorkshopVotes.Add(startedForItemID, WorkshopVote.Down); // this item has been voted down
                        }
                    }
                    else if (vote.VoteSkipped)
                    {
                        setStateNeutral();
                        if (!initialWorkshopVotes.ContainsKey(startedForItemID))
                        {
                            initialWorkshopVotes.Add(startedForItemID, WorkshopVote.Neutral); // this item is new to the player (previously had no vote)
                        }
                    }
                    else
                    {
                        setStateNeutral();
                        if (!initialWorkshopVotes.ContainsKey(startedForItemID))
                        {
                            initialWorkshopVotes.Add(startedForItemID, WorkshopVote.Neutral); // this item is new to the player (previously had no vote)
                        }
                    }
                }
            }
        }
        catch
        { }
        
        // This runs even for a stale or failed result. A failed fetch leaves no initial vote, so
        // clicks on that item still send votes but don't change the counts.
        buttonsInteractable = true;
    }

    /// <summary>
    /// Fire-and-forget. The UI and counts update right away whether or not the request succeeds.
    /// </summary>
    private async void VoteCurrentItem(bool voteUp)
    {
        try
        {
            await CurrentItem.Vote(voteUp);
        }
        catch
        {
            //possibly offline? anyway :shrug:
        }
    }

    //Neutral state, meaning the player did not vote this item up or down
    private void setStateNeutral()
    {
        UpVoteAnimator.SetBool("Voted", false);
        DownVoteAnimator.SetBool("Voted", false);
        UpVoteImage.color = Color_UpNeutral;
        DownVoteImage.color = Color_DownNeutral;
    }

    private void setStateUpVoted()
    {
        UpVoteAnimator.SetBool("Voted", true);
        DownVoteAnimator.SetBool("Voted", false);
        UpVoteImage.color = Color_UpClicked;
        DownVoteImage.color = Color_DownNeutral;
    }

    private void setStateDownVoted()
    {
        UpVoteAnimator.SetBool("Voted", false);
        DownVoteAnimator.SetBool("Voted", true);
        UpVoteImage.color = Color_UpNeutral;
        DownVoteImage.color = Color_DownClicked;
    }

    public void HoverOverUpButton(bool hovering)
    {
        UpVoteAnimator.SetBool("Hover", hovering);
    }

    public void HoverOverDownButton(bool hovering)
    {
        DownVoteAnimator.SetBool("Hover", hovering);
    }

    public void ClickUpButton()
    {
        if (!buttonsInteractable) return;
        VoteCurrentItem(true);
        UpVoteAnimator.SetTrigger("Clicked");
        UpVoteImage.color = Color_UpClicked;
        DownVoteImage.color = Color_DownNeutral;
        // Clicking the vote that was already there records Unchanged, so the counts revert to the
        // fetched values rather than adding one twice.
        if (initialWorkshopVotes.TryGetValue(CurrentItemID,out var initialVote))
        {
            if (initialVote == WorkshopVote.Up)
            {
                workshopVoteChanges[CurrentItemID] = WorkshopVoteChange.Unchanged;
            }
            else if (initialVote == WorkshopVote.Down) 
            {
                workshopVoteChanges[CurrentItemID] = WorkshopVoteChange.ChangedDownToUp;
            }
            else if (initialVote == WorkshopVote.Neutral)
            {
                workshopVoteChanges[CurrentItemID] = WorkshopVoteChange.VotedUp;
            }
        }
        SetVoteTextFields(CurrentItem);
    }

    public void ClickDownButton()
    {
        if (!buttonsInteractable) return;
        VoteCurrentItem(false);
        DownVoteAnimator.SetTrigger("Clicked");
        UpVoteImage.color = Color_UpNeutral;
        DownVoteImage.color = Color_DownClicked;
        
        if (initialWorkshopVotes.TryGetValue(CurrentItemID,out var initialVote))
        {
            if (initialVote == WorkshopVote.Up)
            {
                workshopVoteChanges[CurrentItemID] = WorkshopVoteChange.ChangedUpToDown;
            }
            else if (initialVote == WorkshopVote.Down) 
            {
                workshopVoteChanges[CurrentItemID] = WorkshopVoteChange.Unchanged;
            }
            else if (initialVote == WorkshopVote.Neutral)
            {
                workshopVoteChanges[CurrentItemID] = WorkshopVoteChange.VotedDown;
            }
        }
        SetVoteTextFields(CurrentItem);
    }

    private void OnDisable()
    {
        // Only desktop forgets the current item when disabled. Elsewhere, re-enabling with the
        // same item skips the refetch.
        if (PlatformHelper.IsDesktop)
        {
            CurrentItemID = 0;
        }
    }

    /// <summary>
    /// Applies at most one vote's delta to the fetched counts, based on this session's recorded
    /// change. With no baseline or no change, the counts are returned as-is.
    /// </summary>
    private uint getSessionCorrectedVotes(Item item, bool checkUpVotes)
    {
        ulong itemID = item.Id.Value;
        uint faultyUp = item.VotesUp;
        uint faultyDown = item.VotesDown;
        if (initialWorkshopVotes.TryGetValue(itemID, out var initialVote) && workshopVoteChanges.TryGetValue(itemID,out var changeInCurrentRecord)) {
            switch (changeInCurrentRecord) {
                case WorkshopVoteChange.Unchanged:
                    return checkUpVotes == false ? faultyDown : faultyUp;
                case WorkshopVoteChange.VotedUp:
                    if (checkUpVotes == false) { return faultyDown; } 
                    // Saturating add. For example, 10 up with VotedUp shows 11. A value of
                    // MaxValue-1 or more clamps to MaxValue.
                    return (faultyUp < UInt32.MaxValue-1 ? faultyUp + 1 : UInt32.MaxValue); 
                case WorkshopVoteChange.VotedDown:
                    if (checkUpVotes == false) { return (faultyDown < UInt32.MaxValue-1? faultyDown+1:UInt32.MaxValue); }
                    return faultyUp;
                case WorkshopVoteChange.ChangedDownToUp:
                    // Saturating subtract. For example, 5 down with ChangedDownToUp shows 4.
                    // Values of 1 or less clamp to 0, so 1 shows 0 rather than wrapping.
                    if (checkUpVotes == false) { return (faultyDown > (UInt32)1 ? faultyDown-1: 0); }
                    return (faultyUp < UInt32.MaxValue-1 ? faultyUp + 1 : UInt32.MaxValue); 
                case WorkshopVoteChange.ChangedUpToDown:
                    if (checkUpVotes == false) { return (faultyDown < UInt32.MaxValue-1? faultyDown+1:UInt32.MaxValue); }
                    return (faultyUp > (uint)1? faultyUp-1: 0);
            }
        }

        return (checkUpVotes == false ? faultyDown : faultyUp);
    }
    
    public void SetVoteTextFields(Item item)
    {
        UpVotesText.text = getSessionCorrectedVotes(item,true).ToString();
        DownVotesText.text = getSessionCorrectedVotes(item,false).ToString();
    }
}
