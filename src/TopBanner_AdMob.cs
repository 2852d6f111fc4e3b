/*
 * Subclasses TopBanner without adding members, so it behaves exactly like TopBanner.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.UI;

internal class TopBanner_AdMob : TopBanner
{

}
