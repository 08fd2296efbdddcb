/*
 * Pins an item to a Live2D drawable by following a few of its mesh vertices. InitializeTrackig
 * picks the vertex indices, either from the item's metadata or as the ones nearest the item. It
 * records their starting positions and the offset from their centroid, and writes the pin data
 * back to the metadata. Each LateUpdate re-reads the deformed mesh and moves the item to the new
 * centroid plus that offset. It also rotates the first child by the average signed angle between
 * consecutive vertex pairs, then versus now. InitializeTrackig must run first, since it sets the
 * mesh filter and the vertex list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Live2D.Cubism.Core;

public class CubismDrawableTracker : MonoBehaviour
{
	/// <summary>
	/// Number of followed vertices; initialization keeps it between 2 and the vertex count minus
	/// one.
	/// </summary>
	private int vertCount = 6;
	private List<int> nearestVertexIDs = new List<int>() { };
	private List<Vector3> initialVertices = new List<Vector3>() { };
	private List<Vector3> currentVertices = new List<Vector3>() { };
	private Mesh mesh;
	private Vector3 centerOfNearestVertices;
	private Vector3 offsetToCenterOfNearestVertices;
	private CubismDrawable cubismDrawable;
	private Transform modelTransform;
	private Transform rotationTransform;
	[SerializeField] private float baseRotation = 0f;
	private MeshFilter filter;
	[SerializeField] private float initialRotation = 0f;

	public bool TrackPosition = true;
	public bool TrackRotation = true;
	public string DrawableName;

	[SerializeField] private Vector3 rotationTarget = new Vector3(0f, 0f, 0f);
	private Vector3 positionTarget = new Vector3(0f, 0f, 0f);

	/// <summary>
	/// Stop using this tracker and destroy it
	/// </summary>
	public void StopTracking()
	{
		enabled = false;
		// Removes the component at once instead of at the end of the frame.
		DestroyImmediate(this);
	}

	/// <summary>
	/// Reposition this tracker to the provided drawable
	/// </summary>
	public void InitializeTrackig(CubismDrawable drawable, ItemMetadata itemInfo, bool autoAttach, Transform modelScaleTranslateRotateTransform)
	{
		List<int> vertexIDs = new List<int>() { };
		Vector3? centerOffset = null;
		if (autoAttach && itemInfo != null && itemInfo.PinnedVertexIDs != null)
		{
			transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			int counter = 0;
			// IDs are space-separated; tokens that are not numbers are skipped, and only the first
			// vertCount are kept.
			string[] vertexStrings = itemInfo.PinnedVertexIDs.Split(' ');
			foreach (string idStr in vertexStrings)
			{
				if (int.TryParse(idStr, out int id))
				{
					if (counter < vertCount)
					{
						vertexIDs.Add(id);
						counter++;
					}
				}
			}
			centerOffset = itemInfo.PinnedVertexCenterOffset;
		}
		// A stored pin needs a center offset and at least two IDs; otherwise the nearest-vertex
		// choice is used.
		autoAttach = autoAttach && vertexIDs != null && centerOffset.HasValue && vertexIDs.Count() >= 2;

		cubismDrawable = drawable;
		DrawableName = cubismDrawable.name;
		modelTransform = modelScaleTranslateRotateTransform;
		// On desktop the model's z rotation becomes the base to subtract and the start angle is 0;
		// elsewhere the base is 0 and the child's current z angle is the start.
		baseRotation = PlatformHelper.IsDesktop ? modelTransform.localEulerAngles.z : 0;
		initialRotation = PlatformHelper.IsDesktop? 0: transform.GetChild(0).localEulerAngles.z;

		filter = cubismDrawable.GetComponent<MeshFilter>();
		mesh = filter.sharedMesh;
		mesh.GetVertices(initialVertices);
		if(autoAttach)
		{
			// Any stored ID beyond the mesh's vertex count also falls back to the nearest-vertex
			// choice.
			autoAttach = vertexIDs.All(vertID => vertID < mesh.vertexCount);
		}
		// Example: a 4-vertex mesh gives 3. A 1-vertex mesh gives 0, which is then raised to 2.
		if (vertCount >= mesh.vertexCount)
		{
			vertCount = mesh.vertexCount - 1;
		}
		if (vertCount < 2)
		{
			vertCount = 2;
		}
		int count = 0;
		// Maps each vertex index to its distance from the item's local position, sorts them
		// ascending, and takes the first vertCount indices.
		nearestVertexIDs = autoAttach ? vertexIDs : initialVertices.ToDictionary(g => count, g => Vector3.Distance(initialVertices[count++], transform.localPosition)).OrderBy(i => i.Value).ToDictionary(i => i.Key, i => i.Value).Keys.Take(vertCount).ToList();

		for (int j = 0; j < vertCount; ++j)
		{
			// Only x and y are summed, so the centroid's z is unchanged.
			centerOfNearestVertices.x += initialVertices[nearestVertexIDs[j]].x;
			centerOfNearestVertices.y += initialVertices[nearestVertexIDs[j]].y;
		}
		centerOfNearestVertices /= vertCount;
		// A stored offset places the item back where it was saved relative to the vertices.
		offsetToCenterOfNearestVertices = autoAttach ? centerOffset.Value : transform.localPosition - centerOfNearestVertices;
		rotationTransform = transform.GetChild(0);

		positionTarget = transform.localPosition;
		rotationTarget = rotationTransform.localEulerAngles;
		enabled = true;

		if (autoAttach)
		{
			// Averages the signed angle from the current vertex pairs to the saved pair positions
			// and subtracts it from initialRotation, so rotation measured against initialVertices
			// keeps the saved orientation.
			float averageAngle = 0f;
			for (int j = 0; j < vertCount; j++)
			{
				if (j < vertCount - 1)
				{
					Vector2 a = initialVertices[nearestVertexIDs[j]] - initialVertices[nearestVertexIDs[j + 1]];
					Vector2 b = itemInfo.PinnedVertexPositions[j] - itemInfo.PinnedVertexPositions[j + 1];
					averageAngle += Vector2.SignedAngle(a, b);
				}
			}
			averageAngle /= vertCount - 1;
			initialRotation -= averageAngle;
			itemInfo.ModelRotationWhenPinned = modelTransform.localEulerAngles.z;
			// Stores the IDs actually used, so a later auto-attach can find the same vertices.
			itemInfo.PinnedVertexIDs = string.Join(" ", GetAttachedVertexIDs());
		}
		else
		{
			itemInfo.ModelRotationWhenPinned = modelTransform.localEulerAngles.z;
			// A fresh pin saves the chosen vertices' positions for the angle comparison on a later
			// auto-attach.
			itemInfo.PinnedVertexPositions = new List<Vector3>() { };
			for (int j = 0; j < vertCount; ++j)
			{
				itemInfo.PinnedVertexPositions.Add(initialVertices[nearestVertexIDs[j]]);
			}
		}
	}

	void LateUpdate()
	{

		Vector3 currentCenter = new Vector3(0f, 0f, 0f);
		float averageAngle = 0f;
		mesh = filter.sharedMesh;
		mesh.GetVertices(currentVertices);
		// Example with 3 vertices: pair angles of 10° and 20° average to 15°.
		for (int i = 0; i < vertCount; ++i)
		{
			currentCenter.x += currentVertices[nearestVertexIDs[i]].x;
			currentCenter.y += currentVertices[nearestVertexIDs[i]].y;
			if (i < vertCount - 1)
			{
				Vector2 a = initialVertices[nearestVertexIDs[i]] - initialVertices[nearestVertexIDs[i + 1]];
				Vector2 b = currentVertices[nearestVertexIDs[i]] - currentVertices[nearestVertexIDs[i + 1]];
				averageAngle += Vector2.SignedAngle(a, b);
			}
		}
		currentCenter /= vertCount;
		averageAngle /= vertCount - 1;
		if (TrackPosition)
		{
			setPositionTo(currentCenter + offsetToCenterOfNearestVertices);
		}
		if (TrackRotation)
		{
			setRotationTo(averageAngle + initialRotation - baseRotation);
		}

		doItemPositionRotationFadeStep();
	}

	private void setRotationTo(float newRotation)
	{
		Vector3 rotation = rotationTarget;
		rotation.z = newRotation;
		rotationTarget = rotation;
	}
	private void setPositionTo(Vector3 newPosition)
	{
		// The item stays on the z = 0 plane whatever the vertex depth.
		newPosition.z = 0;
		positionTarget = newPosition;
	}

	/// <summary>
	/// Applies the targets directly, with no easing between frames.
	/// </summary>
	private void doItemPositionRotationFadeStep()
	{
		transform.localPosition = positionTarget;
		transform.GetChild(0).localEulerAngles = rotationTarget;
	}

	/// <summary>
	/// Gets currently attached vertex IDs
	/// </summary>
	public List<int> GetAttachedVertexIDs()
	{
		return nearestVertexIDs != null ? nearestVertexIDs : new List<int>();
	}

	/// <summary>
	/// Gets the position offset to the center of the current attached vertices
	/// </summary>
	public Vector3 GetAttachmentCenterOffset()
	{
		return offsetToCenterOfNearestVertices;
	}
}
