/*
 * Asset that stores a list of points, hidden from the default inspector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SOLDEREX
{
	public class LayoutData : ScriptableObject
	{
		[HideInInspector] public List<Vector3> points;
	}
}
