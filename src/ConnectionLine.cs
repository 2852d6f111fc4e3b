// One piece of the line drawn between connected dots: its two local end points, colour and break counter.
using UnityEngine;

class ConnectionLine : MonoBehaviour
{
    internal int breakVal;
    internal Vector3 localP1;
    internal Vector3 localP2;
    internal Color Color;
}
