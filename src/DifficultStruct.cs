/*
 * Holds one difficulty's settings for a map: the move direction, several intCS fields that are
 * used as indices into tables on Menu_MAPPARAMS, and a per-dot-type chance list. That list is
 * padded on demand to match GameManager.DotInfo. DotTypesList, DotInfoList and DotChance all apply
 * the same filter in the same order, so index i refers to the same dot type in each. Equality
 * compares every setting, and Clone copies the chance array so the copy can be edited on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Protection;
using UnityEngine;

[Serializable]
public struct DifficultStruct : IEquatable<DifficultStruct>, ICloneable
{
	[SerializeField]
	private MoveDirections _MoveDirectionsTarget;

	[SerializeField]
	internal Difficult DifficultTarget;

	[SerializeField]
	internal intCS MinLenghtLine;

	[SerializeField]
	internal intCS MinLinesCountOnStart;

	[SerializeField]
	internal intCS Health;

	[SerializeField]
	internal intCS RotateCountIndex;

	[SerializeField]
	internal intCS DestroyCountIndex;

	[SerializeField]
	internal intCS DestrouSpawnTimeIndex;

	[OptionalField]
	[SerializeField]
	private DotPointerStruct[] DotTypes;

	[SerializeField]
	internal MoveDirections MoveDirectionsTarget
	{
		get
		{
			// An unset direction is replaced with M8_HVDzigzag when read and stored back, so later
			// reads return it directly.
			if (_MoveDirectionsTarget == MoveDirections.M0_Undefined)
			{
				_MoveDirectionsTarget = MoveDirections.M8_HVDzigzag;
			}
			return _MoveDirectionsTarget;
		}
		set
		{
			_MoveDirectionsTarget = value;
		}
	}

	/// <summary>
	/// These three properties look up the stored index in the matching Menu_MAPPARAMS array. An
	/// index outside that array throws.
	/// </summary>
	internal int RotateCount_GET => StaticField<Menu_MAPPARAMS>.get.rotateCounts[RotateCountIndex];

	internal int DestroCount_GET => StaticField<Menu_MAPPARAMS>.get.destroyCount[DestroyCountIndex];

	internal int DestrouSpawnTime_GET => StaticField<Menu_MAPPARAMS>.get.destroyTimes[DestrouSpawnTimeIndex];

	internal DotPointerStruct[] DotTypes_Reference
	{
		get
		{
			// A null array becomes empty and is then padded. New entries take the name at the same
			// position in DotInfo, with chance 0, so they count as disabled. For example, 3 stored
			// entries and 5 DotInfo entries give entries 3 and 4 the names DotInfo[3].Name and
			// DotInfo[4].Name. A longer array is never shrunk.
			if (DotTypes == null)
			{
				DotTypes = new DotPointerStruct[0];
			}
			if (DotTypes.Length < StaticField<GameManager>.get.DotInfo.Length)
			{
				int oldLength = DotTypes.Length;
				Array.Resize(ref DotTypes, StaticField<GameManager>.get.DotInfo.Length);
				for (int i = oldLength; i < DotTypes.Length; i++)
				{
					DotTypes[i].PTR = StaticField<GameManager>.get.DotInfo[i].Name;
					DotTypes[i].RandomChance = 0f;
				}
			}
			return DotTypes;
		}
	}

	/// <summary>
	/// Entries whose chance is exactly 0 are skipped.
	/// </summary>
	internal List<string> DotTypesList => (from d in DotTypes_Reference
		where d.RandomChance != 0f
		select d.PTR).ToList();

	/// <summary>
	/// Each name is matched ordinally to the first DotInfo entry with that Name. First throws if no
	/// entry matches.
	/// </summary>
	internal List<DotInfoStruct> DotInfoList => (from d in DotTypes_Reference
		where d.RandomChance != 0f
		select d into t
		select StaticField<GameManager>.get.DotInfo.First((DotInfoStruct dot) => string.Compare(dot.Name, t.PTR, StringComparison.Ordinal) == 0)).ToList();

	internal float[] DotChance => (from d in DotTypes_Reference
		where d.RandomChance != 0f
		select d.RandomChance).ToArray();

	/// <summary>
	/// Keeps zero-chance entries, so positions line up with DotTypes_Reference.
	/// </summary>
	internal float[] DotChance_IncludeDisable => (from d in DotTypes_Reference
		select d.RandomChance).ToArray();

	public bool Equals(DifficultStruct other)
	{
		bool equal = DifficultTarget == other.DifficultTarget && MinLenghtLine.Equals(other.MinLenghtLine) && MinLinesCountOnStart.Equals(other.MinLinesCountOnStart) && Health.Equals(other.Health);
		// Reading DotTypes_Reference on both sides pads both arrays and checks that their lengths
		// match, which keeps the loop's indexing in range.
		equal &= DotTypes_Reference.Length == other.DotTypes_Reference.Length;
		if (!equal)
		{
			return false;
		}
		for (int i = 0; i < DotTypes.Length; i++)
		{
			equal &= DotTypes[i].Equals(other.DotTypes[i]);
		}
		equal &= _MoveDirectionsTarget.Equals(other._MoveDirectionsTarget);
		equal &= RotateCountIndex.Equals(other.RotateCountIndex);
		equal &= DestroyCountIndex.Equals(other.DestroyCountIndex);
		return equal & DestrouSpawnTimeIndex.Equals(other.DestrouSpawnTimeIndex);
	}

	public object Clone()
	{
		// The array is copied with ToArray so that edits to the clone's chances leave the original
		// alone. A null array stays null.
		DifficultStruct result = (DifficultStruct)MemberwiseClone();
		result.DotTypes = DotTypes?.ToArray();
		return result;
	}

	[OnDeserialized]
	private void SetValuesOnDeserializing(StreamingContext context)
	{
	}
}
