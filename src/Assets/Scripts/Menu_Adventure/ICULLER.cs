// An adventure map object shown or hidden by Menu_ADVENTURE's visibility culling.
using UnityEngine;

internal interface ICULLER
{
    GameObject gameObject { get; }
    bool ACTIVE { get; }
}
