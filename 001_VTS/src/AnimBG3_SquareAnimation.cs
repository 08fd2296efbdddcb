/*
 * Fills a container with copies of a template object, spawning one every 0.01 seconds through
 * InvokeRepeating until a platform-scaled count is reached, and can stop spawning and destroy the
 * copies. LoadSquares must run before SpawnSquare, since it creates the list the spawned objects
 * go into.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimBG3_SquareAnimation : MonoBehaviour
{
	public GameObject SquareTemplate;
    public GameObject SquareContainer;
    [Range(1, 256)] public int NumberOfSquares;
    private int NumberOfSquaresAdjustedForScreenSize;
    private int squareCounter;
    private List<GameObject> allSquares;

    public void LoadSquares()
    {
        if (PlatformHelper.IsDesktop)
        {
            // The scaled count is truncated: NumberOfSquares 100 gives 250 on desktop and 110
            // elsewhere.
            NumberOfSquaresAdjustedForScreenSize = (int)(NumberOfSquares * 2.5);
        }
        else
        {
            NumberOfSquaresAdjustedForScreenSize = (int)(NumberOfSquares * 1.1);
        }

        allSquares = new List<GameObject>();
        InvokeRepeating(nameof(SpawnSquare), 0.0f, 0.01f);
    }

    public void PauseLoadingSquares()
    {
        if (allSquares == default)
        {
            return;
        }
        
        CancelInvoke(nameof(SpawnSquare));
        allSquares.ForEach(x => { Destroy(x); });
        squareCounter = 0;
    }

    void SpawnSquare()
    {
        if (checkIfAllSquaresLoaded())
        {
            CancelInvoke(nameof(SpawnSquare));
            return;
        }
        
        var squareObj = Instantiate(SquareTemplate, SquareContainer.transform);
        // A template named "Square{i}" gives "Square0", "Square1" and so on, because the counter
        // is read before it is increased.
        squareObj.name = SquareTemplate.name.Replace("{i}", string.Format("{0}", squareCounter++));
        
        allSquares.Add(squareObj);
    }

    private bool checkIfAllSquaresLoaded()
    {
        return squareCounter >= NumberOfSquaresAdjustedForScreenSize;
    }
    
}
