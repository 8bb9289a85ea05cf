// Stand-in for the spline trail renderer: the trail's spline of knots and its maximum length; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class SplineTrailRenderer : MonoBehaviour
{
	public float maxLength;
	public Spline spline = new Spline();

	// Clears the drawn trail; this stand-in draws none.
	public void Clear() { }
}

public class Spline
{
	public List<Knot> knots = new List<Knot>();
	public float length;

	public void Clear() { knots.Clear(); }

	// Measures the curve through its knots.
	public void Parametrize()
	{
		length = 0;
		for (int i = 1; i < knots.Count; i++)
			length += Vector3.Distance(knots[i - 1].position, knots[i].position);
	}
}

public class Knot
{
	public Vector3 position;

	public Knot(Vector3 position) { this.position = position; }
}
