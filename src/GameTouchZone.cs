/*
 * Keeps the dots registered for a game and maps screen touches to them. A touch is converted
 * through gameCamera and the DotRoot transform into dot-local space. A dot is hit when it is
 * selectable, within a squared distance of 1.1·cellHeigh², and within half a cell on each axis.
 * OnDown passes the touch to the first hit dot, and GetDotByTouch returns that dot. AddDot,
 * RemoveDot and OnCloseLevel keep the set current.
 */
using System;
using System.Collections.Generic;
using static MyTouchModule;
using UnityEngine;

[ExecuteInEditMode]
internal class GameTouchZone : MonoBehaviour, TouchableObject
{
	public GameAbstract TargetGame;

	public BoxCollider2D boxCollider2D;

	private SortedDictionary<Dot, bool> dotList = new SortedDictionary<Dot, bool>();

	public void OnDown(MyTouch touch)
	{
		Vector2 touchLocalPos = TargetGame.DotRoot.transform.InverseTransformPoint(TargetGame.gameCamera.ScreenToWorldPoint(touch.position));
		// With cellHeigh 1 the squared bound is 1.1, while the box checks limit each axis offset
		// to 0.5.
		float maxSqrDistance = TargetGame.cellHeigh * TargetGame.cellHeigh * 1.1f;
		// SortedDictionary iterates in Dot key order, so when dots overlap, the earliest one in
		// that order wins.
		foreach (KeyValuePair<Dot, bool> dot in dotList)
		{
			if (dot.Key.IsSelectable && MathFix.SqrDistanceTo32_FIX(dot.Key.localPosition2, touchLocalPos) < maxSqrDistance && Math.Abs(touchLocalPos.y - dot.Key.localPosition2.y) <= TargetGame.cellHeigh / 2f && Math.Abs(touchLocalPos.x - dot.Key.localPosition2.x) <= TargetGame.cellHeigh / 2f)
			{
				dot.Key.OnDown(touch);
				break;
			}
		}
	}

	internal Dot GetDotByTouch(MyTouch touch)
	{
		Vector2 touchLocalPos = TargetGame.DotRoot.transform.InverseTransformPoint(TargetGame.gameCamera.ScreenToWorldPoint(touch.position));
		float maxSqrDistance = TargetGame.cellHeigh * TargetGame.cellHeigh * 1.1f;
		foreach (KeyValuePair<Dot, bool> dot in dotList)
		{
			if (dot.Key.IsSelectable && MathFix.SqrDistanceTo32_FIX(dot.Key.localPosition2, touchLocalPos) < maxSqrDistance && Math.Abs(touchLocalPos.y - dot.Key.localPosition2.y) <= TargetGame.cellHeigh / 2f && Math.Abs(touchLocalPos.x - dot.Key.localPosition2.x) <= TargetGame.cellHeigh / 2f)
			{
				return dot.Key;
			}
		}
		return null;
	}

	internal bool ObjectIsFar(Dot dot, Dot startDot, MyTouch touch)
	{
		Vector2 touchLocalPos = TargetGame.DotRoot.transform.InverseTransformPoint(TargetGame.gameCamera.ScreenToWorldPoint(touch.position));
		// The near radius is 0.45·cellHeigh, squared. With cellHeigh 1 this gives 0.2025.
		double nearSqrDistance = TargetGame.cellHeigh / 2f * 0.9;
		nearSqrDistance *= nearSqrDistance;
		float touchSqrDistance = MathFix.SqrDistanceTo32_FIX(startDot.localPosition2, touchLocalPos);
		double maxTouchSqrDistance = MathFix.SqrDistanceTo32_FIX(startDot.localPosition2, dot.localPosition2) + nearSqrDistance;
		// Fails when the touch is farther from startDot than the dot's squared distance plus the
		// squared near radius. Otherwise it passes only when the touch lies outside the dot's near
		// radius.
		if (touchSqrDistance > maxTouchSqrDistance)
		{
			return false;
		}
		return MathFix.SqrDistanceTo32_FIX(dot.localPosition2, touchLocalPos) > nearSqrDistance;
	}

	internal bool ObjectIsFar(Dot dot)
	{
		double nearSqrDistance = TargetGame.cellHeigh / 2f * 0.9;
		nearSqrDistance *= nearSqrDistance;
		// Uses the same near radius, measured against the dot's _TargetLocapPosition instead of a
		// touch.
		return MathFix.SqrDistanceTo32_FIX(dot.localPosition2, dot._TargetLocapPosition) > nearSqrDistance;
	}

	internal bool Contains(Dot dot, MyTouch touch)
	{
		Vector2 touchLocalPos = TargetGame.DotRoot.transform.InverseTransformPoint(TargetGame.gameCamera.ScreenToWorldPoint(touch.position));
		// A pure half-cell box test with no selectability check.
		if (Math.Abs(touchLocalPos.y - dot.localPosition2.y) > TargetGame.cellHeigh / 2f || Math.Abs(touchLocalPos.x - dot.localPosition2.x) > TargetGame.cellHeigh / 2f)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Always reads false, and the setter discards its value.
	/// </summary>
	public bool Used
	{
		get
		{
			return false;
		}
		set
		{
		}
	}

	public void AddDot(Dot newDot)
	{
		// SortedDictionary.Add throws if the dot is already registered.
		dotList.Add(newDot, value: false);
	}

	public void RemoveDot(Dot dot)
	{
		// Removing an unregistered dot does nothing.
		dotList.Remove(dot);
	}

	public void OnCloseLevel()
	{
		dotList.Clear();
	}
}
