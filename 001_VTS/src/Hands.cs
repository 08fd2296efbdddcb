/*
 * Holds one tracking frame with at most one left and one right hand, and parses it from a binary
 * packet in the machine's byte order. The packet starts with a double timestamp, an int hand count
 * and an int camera ID. Then come all the hand headers (id, side, score), followed by one block of
 * 21 landmarks (id, x, y, z) per hand. Landmark blocks are assigned to LeftHand or RightHand
 * according to which sides the headers claimed.
 */
using System;
using UnityEngine;

[Serializable]
public class Hands
{
    public const int HAND_LANDMARK_POINTS = 21;
    
    public double Timestamp;
    public int NumberOfHands;
    public int CameraID;
    public HandData LeftHand;
    public HandData RightHand;
    
    public HandTrackingState GetTrackingState()
    {
        if (LeftHand.Tracked && RightHand.Tracked) 
            return HandTrackingState.Both;
        if (LeftHand.Tracked) 
            return HandTrackingState.LeftOnly;
        if (RightHand.Tracked) 
            return HandTrackingState.RightOnly;
        else
            return HandTrackingState.None;
    }
    
    
    public enum HandTrackingState
    {
        None,
        LeftOnly,
        RightOnly,
        Both,
    }

    /// <summary>
    /// Each reader returns the value at the offset and advances the offset by the value's size;
    /// BitConverter throws if too few bytes remain.
    /// </summary>
    private static float readFloat(byte[] b, ref int o)
    {
        float val = BitConverter.ToSingle(b, o);
        o += 4;
        return val;
    }
    private static int readInt(byte[] b, ref int o)
    {
        int val = BitConverter.ToInt32(b, o);
        o += 4;
        return val;
    }
    private static double readDouble(byte[] b, ref int o)
    {
        double val = BitConverter.ToDouble(b, o);
        o += 8;
        return val;
    }

    public void ReadFromPacket(byte[] buffer)
    {
        int offset = 0;

        Timestamp = readDouble(buffer, ref offset);
        NumberOfHands = readInt(buffer, ref offset);
        CameraID = readInt(buffer, ref offset);

        // each hand consists of a header (id, side, score) and its landmarks (id, x, y, z)
        int bytesPerHand = 4 + 4 + 4 + HAND_LANDMARK_POINTS * (4 + 4 + 4 + 4);
        // With a 16-byte header and 12 + 21 * 16 = 348 bytes per hand, a 712-byte buffer holds
        // (712 - 16) / 348 = 2 hands, so a claimed count of 5 becomes 2 and a negative count
        // becomes 0.
        int maxHandsInBuffer = (buffer.Length - offset) / bytesPerHand;
        if (NumberOfHands < 0)
            NumberOfHands = 0;
        else if (NumberOfHands > maxHandsInBuffer)
            NumberOfHands = maxHandsInBuffer;

        // Fresh objects are created on every parse; a hand that no header claims stays untracked
        // with side Unknown.
        LeftHand = new HandData();
        RightHand = new HandData();
        bool isFirstLeft = false;
        bool handDone = false;
        bool leftDone = false;
        bool rightDone = false;
        bool overwriteLeft = false;
        bool overwriteRight = false;
        
        for (int i = 0; i < NumberOfHands; i++)
        {
            
            int id = readInt(buffer, ref offset);
            int leftOrright = readInt(buffer, ref offset);
            float handScore = readFloat(buffer, ref offset);

            // Side 0 means left and any other value means right. A second header for a side
            // already taken only sets the overwrite flag, and its id and score are dropped.
            if (leftOrright == 0) // if left
            {       //overwrite other hand
                if (leftDone)
                    overwriteLeft = true;
                else
                {
                    leftDone = true;
                    LeftHand.Side = HandData.HandSide.Left;
                    LeftHand.Tracked = true;
                    LeftHand.HandScore = handScore;
                    LeftHand.HandID = id;
                
                    if (handDone == false)
                    {
                        handDone = true;
                        isFirstLeft = true;
                    }
                }
            }
            else //if right
            {       //overwrite other hand
                if (rightDone)
                    overwriteRight = true;
                else
                {
                    rightDone = true;
                    RightHand.Side = HandData.HandSide.Right;
                    RightHand.Tracked = true;
                    RightHand.HandScore = handScore;
                    RightHand.HandID = id;

                    if (handDone == false)
                    {
                        handDone = true;
                        isFirstLeft = false;
                    }
                }
            }
            
        }
            
            
        // Landmark routing: with no duplicate sides, the first block goes to the hand of the first
        // header and the second block to the other hand. If a side was duplicated, every block
        // goes to that side, with left checked first, and later blocks overwrite earlier ones. For
        // example, headers Right then Left send block 0 to Right and block 1 to Left.
        HandData currentHand = RightHand;
        
        if (isFirstLeft)
            currentHand = LeftHand;

        
        for (int j = 0; j < NumberOfHands; j++)
        {
            if (!overwriteRight && !overwriteLeft)   // only switch if most likely detections are done first
            {
                if (j == 1)
                {
                            
                    if (isFirstLeft)
                        currentHand = RightHand;
                    else
                        currentHand = LeftHand;
                }
            }
            else if (overwriteLeft) // because there are not necessarily 2 hands, we need to overwrite them
                currentHand = LeftHand;
            else if (overwriteRight)
                currentHand = RightHand;
        
            for (int i = 0; i < 21; i++)
            {
                int landmarkID = readInt(buffer, ref offset);        
                float x = readFloat(buffer, ref offset);
                float y = readFloat(buffer, ref offset);
                float z = readFloat(buffer, ref offset);

                // Landmark IDs outside 0 to 20 are still read, to keep the offset aligned, but are
                // discarded; points that are never sent keep their zero default.
                if (landmarkID >= 0 && landmarkID < currentHand.Points.Length)
                    currentHand.Points[landmarkID] = new Vector3(x, y, z);   
            }
        }
    }

    public Hands()
    {
        // Sides are set here, unlike the parsed hands, which start as Unknown until a header
        // claims them.
        LeftHand = new HandData();
        RightHand = new HandData();
        
        LeftHand.Side = HandData.HandSide.Left;
        RightHand.Side = HandData.HandSide.Right;
    }

    public Hands(Hands readHandData)
    {
        Timestamp = readHandData.Timestamp;
        NumberOfHands = readHandData.NumberOfHands;
        CameraID = readHandData.CameraID;
        // Each hand is copied through the HandData copy constructor, so the landmark arrays are
        // not shared.
        LeftHand = new HandData(readHandData.LeftHand);
        RightHand = new HandData(readHandData.RightHand);
    }
}
