using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class VisibilityHelper {
	/// <returns><c>true</c>, if all four corners of the box collider 2D are outside the field of view, <c>false</c> otherwise.</returns>
	/// <param name="camera">Camera.</param>
	/// <param name="collider">Box Collider 2D.</param>
	public static bool AllFourCornersInvisibleFromCamera (Camera camera, BoxCollider2D collider) {

		if (camera == null || collider == null)
			return true;

		// Bounds is axis-aligned, so a rotated box is tested using its enclosing rectangle.
		Bounds bounds = collider.bounds;
		float maxX    = bounds.max.x;
		float maxY    = bounds.max.y;
		float minX    = bounds.min.x;
		float minY    = bounds.min.y;
		float centerZ = bounds.center.z;

		/*
		The world z-coordinate is a distance from the camera.
		Passing the value of field Transform.position.z as worldZ (depth),
		the experssion evaluates as a distance from the plane
		on which the camera transform.position lies.
		*/

		/*
		Conversion from world space to viewport space is calculated as following.
		positionXViewport is between 0 and 1 when representing a visible world space location.
		*/
		return !IsPointVisibleFromCamera(camera, camera.WorldToViewportPoint(new Vector3(minX, minY, centerZ)))
			&& !IsPointVisibleFromCamera(camera, camera.WorldToViewportPoint(new Vector3(minX, maxY, centerZ)))
			&& !IsPointVisibleFromCamera(camera, camera.WorldToViewportPoint(new Vector3(maxX, minY, centerZ)))
			&& !IsPointVisibleFromCamera(camera, camera.WorldToViewportPoint(new Vector3(maxX, maxY, centerZ)));
		// In this function, a point of 0.5 in the x coordinate represent center of the display horizontally.
		// Also, 0.5 in the y coordinate will represent the center of the display vertically.
		// In short:
		// ~ Zero represent 0% (left/bottom).
		// ~ Half represent 50% (center).
		// ~ One represent 100% (right/top).
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	/// <remarks>
	/// Note that x-values of less than 0.0f or larger than 1.0f would mean the coordinate is outside the screen.
	/// Also, y-values lesser than 0.0f or larger than 1.0f would mean that the point is outside the screen.
	/// </remarks>
	/// <returns><c>true</c>, if point visible from camera was ised, <c>false</c> otherwise.</returns>
	/// <param name="camera">Camera.</param>
	/// <param name="pointToCheck">Point to check.</param>
	private static bool IsPointVisibleFromCamera (Camera camera, Vector3 pointToCheck) {
		// Only x and y are tested, so depth has no effect. For example, a viewport x of 1.2 is
		// off-screen even when y is 0.5.
		return camera != null &&
			   pointToCheck.x >= 0.0f && pointToCheck.x <= 1.0f &&
			   pointToCheck.y >= 0.0f && pointToCheck.y <= 1.0f;

	}
} // EOC
