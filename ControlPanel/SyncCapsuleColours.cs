/*
 * Copies this object's capsule hand sphere and cylinder colours onto another capsule hand every
 * frame.
 */
using Leap.Unity;
using UnityEngine;

public class SyncCapsuleColours : MonoBehaviour
{
	[SerializeField] private CapsuleHand _toSyncTo;
	private CapsuleHand _toSyncFrom;

	private void Start()
	{
		_toSyncFrom = GetComponent<CapsuleHand>();
	}

	private void Update()
	{
		_toSyncTo.SetCustomColours(_toSyncFrom.SphereColour, _toSyncFrom.CylinderColour);
	}
}
