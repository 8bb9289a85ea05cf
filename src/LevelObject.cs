/*
 * Plain data record for one placed level object: its type, position, rotation and scale, plus
 * per-object state values, with no behaviour of its own.
 */
using UnityEngine;

public class LevelObject
{
				public LevelObjectType objectType;
				public Vector3 position;
				public Quaternion rotation;
				public Vector3 scale;
				public int frozenState = 0;
				public float mergedAmount = 0f;
				public bool moverShakeReverse;
				public bool moverShakeUpDown;
				public int countdownLinkCount;
				public Vector3[] snakeSegmentPositions;
				public bool ghostHaunting;
				public bool eyeStunned;
}
