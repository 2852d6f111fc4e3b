// Marks the game UI's field extension panel (referenced from the scene only).
using UnityEngine;

internal class UI_FieldExtension : MonoBehaviour
{
}
