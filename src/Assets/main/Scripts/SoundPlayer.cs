/*
 * Marker component with no members that also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
internal class SoundPlayer : MonoBehaviour
{
}
