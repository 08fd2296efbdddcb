/*
 * Payload of the model outline event: model identity, hull points, center and window size.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ModelOutlineEvent : IAPIMessage
{
	public string modelID;
	public string modelName;
	public List<Vector2> convexHull;
	public Vector2 convexHullCenter;
	public Vector2Int windowSize;
}
