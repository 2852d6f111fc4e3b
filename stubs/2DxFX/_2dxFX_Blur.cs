// Stand-in for _2dxFX_Blur (2DxFX asset): headless, keeps the blur amount only.
using UnityEngine;

public class _2dxFX_Blur : MonoBehaviour
{
	public float Blur;
}
