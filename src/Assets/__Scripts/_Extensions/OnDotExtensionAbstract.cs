// Base of the items that sit on a dot (multiplier, lighting, orb, ring), told apart by TYPE.
using UnityEngine;

abstract class OnDotExtensionAbstract : MonoBehaviour
{
    public OnDotExtensionType TYPE;
}
