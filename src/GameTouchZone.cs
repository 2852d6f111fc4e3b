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
		Vector2 vector = TargetGame.DotRoot.transform.InverseTransformPoint(TargetGame.gameCamera.ScreenToWorldPoint(touch.position));
		float num = TargetGame.cellHeigh * TargetGame.cellHeigh * 1.1f;
		foreach (KeyValuePair<Dot, bool> dot in dotList)
		{
			if (dot.Key.IsSelectable && MathFix.SqrDistanceTo32_FIX(dot.Key.localPosition2, vector) < num && Math.Abs(vector.y - dot.Key.localPosition2.y) <= TargetGame.cellHeigh / 2f && Math.Abs(vector.x - dot.Key.localPosition2.x) <= TargetGame.cellHeigh / 2f)
			{
				dot.Key.OnDown(touch);
				break;
			}
		}
	}

	internal Dot GetDotByTouch(MyTouch touch)
	{
		Vector2 vector = TargetGame.DotRoot.transform.InverseTransformPoint(TargetGame.gameCamera.ScreenToWorldPoint(touch.position));
		float num = TargetGame.cellHeigh * TargetGame.cellHeigh * 1.1f;
		foreach (KeyValuePair<Dot, bool> dot in dotList)
		{
			if (dot.Key.IsSelectable && MathFix.SqrDistanceTo32_FIX(dot.Key.localPosition2, vector) < num && Math.Abs(vector.y - dot.Key.localPosition2.y) <= TargetGame.cellHeigh / 2f && Math.Abs(vector.x - dot.Key.localPosition2.x) <= TargetGame.cellHeigh / 2f)
			{
				return dot.Key;
			}
		}
		return null;
	}

	internal bool ObjectIsFar(Dot dot, Dot startDot, MyTouch touch)
	{
		Vector2 vector = TargetGame.DotRoot.transform.InverseTransformPoint(TargetGame.gameCamera.ScreenToWorldPoint(touch.position));
		double num = TargetGame.cellHeigh / 2f * 0.9;
		num *= num;
		float num2 = MathFix.SqrDistanceTo32_FIX(startDot.localPosition2, vector);
		double num3 = MathFix.SqrDistanceTo32_FIX(startDot.localPosition2, dot.localPosition2) + num;
		if (num2 > num3)
		{
			return false;
		}
		return MathFix.SqrDistanceTo32_FIX(dot.localPosition2, vector) > num;
	}

	internal bool ObjectIsFar(Dot dot)
	{
		double num = TargetGame.cellHeigh / 2f * 0.9;
		num *= num;
		return MathFix.SqrDistanceTo32_FIX(dot.localPosition2, dot._TargetLocapPosition) > num;
	}

	internal bool Contains(Dot dot, MyTouch touch)
	{
		Vector2 vector = TargetGame.DotRoot.transform.InverseTransformPoint(TargetGame.gameCamera.ScreenToWorldPoint(touch.position));
		if (Math.Abs(vector.y - dot.localPosition2.y) > TargetGame.cellHeigh / 2f || Math.Abs(vector.x - dot.localPosition2.x) > TargetGame.cellHeigh / 2f)
		{
			return false;
		}
		return true;
	}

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
		dotList.Add(newDot, value: false);
	}

	public void RemoveDot(Dot dot)
	{
		dotList.Remove(dot);
	}

	public void OnCloseLevel()
	{
		dotList.Clear();
	}
}
