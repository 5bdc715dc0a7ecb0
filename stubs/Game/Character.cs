// Stand-in for the game's character and its status bars (afflictions). The host makes the local
// character and sets Character.localCharacter.
using System;
using System.Collections.Generic;
using System.Linq;
using Peak.Afflictions;
using UnityEngine;

public class Character : MonoBehaviour
{
    public static Character localCharacter;

    public CharacterData data = new CharacterData();
    public CharacterRefs refs = new CharacterRefs();

    public bool IsLocal => localCharacter == this;

    public class CharacterData
    {
        public bool dead;
        public bool fullyPassedOut;
    }

    public class CharacterRefs
    {
        public CharacterAfflictions afflictions = new CharacterAfflictions();
    }
}

public class CharacterAfflictions
{
    public enum STATUSTYPE { Injury, Hunger, Cold, Poison, Curse }

    readonly float[] _status = new float[Enum.GetValues(typeof(STATUSTYPE)).Length];

    public List<Affliction> afflictionList = new List<Affliction>();

    /// <summary>All bars together, 0..1 of the health bar.</summary>
    public float statusSum => _status.Sum();

    public float GetCurrentStatus(STATUSTYPE type) => _status[(int)type];

    /// <summary>Adds to a bar; the whole health bar holds at most 1. Returns whether it applied.</summary>
    public bool AddStatus(STATUSTYPE type, float amount, bool fromRpc = false, bool playEffects = true, bool notify = true, bool fromPassOut = false, bool allowAbove = true)
    {
        if (amount <= 0f) return false;
        float room = 1f - statusSum;
        if (room <= 0f) return false;
        _status[(int)type] += Mathf.Min(amount, room);
        return true;
    }

    public void SubtractStatus(STATUSTYPE type, float amount, bool fromRpc = false, bool natural = false)
    {
        _status[(int)type] = Mathf.Max(0f, _status[(int)type] - amount);
    }

    public void ClearAllStatus(bool excludeCurse = true, bool fromRpc = false)
    {
        for (int i = 0; i < _status.Length; i++)
            if (!excludeCurse || i != (int)STATUSTYPE.Curse) _status[i] = 0f;
    }

    public bool AddAffliction(Affliction affliction, bool fromRpc = false)
    {
        afflictionList.Add(affliction);
        return true;
    }
}

namespace Peak.Afflictions
{
    public abstract class Affliction
    {
        public float totalTime;
    }

    public class Affliction_InfiniteStamina : Affliction
    {
        public Affliction_InfiniteStamina(float totalTime)
        {
            this.totalTime = totalTime;
        }
    }

    public class Affliction_LowGravity : Affliction
    {
        public int lowGravAmount;

        public Affliction_LowGravity(int lowGravAmount, float totalTime)
        {
            this.lowGravAmount = lowGravAmount;
            this.totalTime = totalTime;
        }
    }

    public class Affliction_HealAll : Affliction
    {
        public float maxHealing;
    }

    public class Affliction_AddBonusStamina : Affliction
    {
        public float staminaAmount;

        public Affliction_AddBonusStamina(float staminaAmount, float totalTime)
        {
            this.staminaAmount = staminaAmount;
            this.totalTime = totalTime;
        }
    }
}
