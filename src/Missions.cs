/*
 * Fills one mission slot with a new random mission. Awake has the SaveData on the object tagged
 * "Data" load missions. CreateMission picks a type: the daily type 8 once per day, or otherwise a
 * random unlocked type that no slot already holds. It then picks a random tier from that type's
 * MissionData and hands the slot's Mission a category code, type + 1, the sprite at the type's
 * index, and the tier's target and rewards. isMissionSubTypeCorrent does the duplicate check by
 * comparing type + 1 against each slot's stored subType.
 */
using System;
using UnityEngine;

public class Missions : MonoBehaviour
{
    /// <summary>
    /// Indexed by mission type. Its length bounds the random roll, so a type can only come up when
    /// the array reaches past its index, and all eighteen types need 18 sprites.
    /// </summary>
    [SerializeField] private Sprite[] sprts;
    /// <summary>
    /// The three arrays are parallel and share one random tier index, so coinsRewart and xpRewart
    /// need at least as many entries as target.
    /// </summary>
    [System.Serializable]
    public struct MissionData
    {
        public int[] target;
        public int[] coinsRewart;
        public int[] xpRewart;
    }
    [System.Serializable]
    public struct MissionArray
    {
        public Mission[] missions;
    }
    /// <summary>
    /// Types 0 to 6 all share collectMissionData. Every other family backs exactly one type: clear
    /// backs 7, daily 8, catch 9, and the destroy families back 10 to 17 in the order listed.
    /// </summary>
    [SerializeField] private MissionData collectMissionData;
    [SerializeField] private MissionData catchMissionData;
    [SerializeField] private MissionData clearMissionData;
    [SerializeField] private MissionData destroyBoxMissionData;
    [SerializeField] private MissionData destroyStoneMissionData;
    [SerializeField] private MissionData destroyCakeMissionData;
    [SerializeField] private MissionData destroySpreaderMissionData;
    [SerializeField] private MissionData destroyPotMissionData;
    [SerializeField] private MissionData destroySlimeMissionData;
    [SerializeField] private MissionData destroyCarpetMissionData;
    [SerializeField] private MissionData destroyCageMissionData;
    /// <summary>
    /// Only the first entry of each array is read, for the daily type 8.
    /// </summary>
    [SerializeField] private MissionData dailyMissionData;

    /// <summary>
    /// Slots are addressed by posInArray, and every slot counts in the duplicate check, including
    /// the one being refilled.
    /// </summary>
    [SerializeField] private MissionArray missions;

    private void Awake()
    {
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().LoadMissions();
    }

    public void CreateMission( int posInArray)
    {
        SaveData save = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();

        int type = 0;
        int subType = 0;

        // The daily mission takes priority once per calendar day, but only if no slot already
        // holds it. The day is counted from DateTime.MinValue, so each date has its own number.
        if(save.dailyMissionDay != (DateTime.Now - DateTime.MinValue).Days && isMissionSubTypeCorrent(8))
        {
            type = 8;
        } else
        {
            // Rolls until a type passes every gate. The refilled slot's own current type counts as
            // taken, so the new mission always differs in type from the one it replaces.
            bool create = true;
            while (create)
            {
                // Range with int arguments excludes the upper bound, so type spans 0 to
                // sprts.Length - 1.
                type = UnityEngine.Random.Range(0, sprts.Length);
                // The daily type is never rolled here; it only comes from the branch above.
                if (type == 8)
                    continue;
                // Types 9 to 17 each need their unlock flag in SaveData, while types 0 to 7 are
                // always allowed.
                if (type == 9 && !save.dropperMissionUnlocked)
                    continue;
                if (type == 10 && !save.boxMissionUnlocked)
                    continue;
                if (type == 11 && !save.stoneMissionUnlocked)
                    continue;
                if (type == 12 && !save.cakeMissionUnlocked)
                    continue;
                if (type == 13 && !save.spreaderMissionUnlocked)
                    continue;
                if (type == 14 && !save.potMissionUnlocked)
                    continue;
                if (type == 15 && !save.slimeMissionUnlocked)
                    continue;
                if (type == 16 && !save.carpetMissionUnlocked)
                    continue;
                if (type == 17 && !save.cageMissionUnlocked)
                    continue;
                if (isMissionSubTypeCorrent(type))
                    create = false;
            }
            
        }

        

        // The first SetMission argument groups types: 1 for collect (0 to 6), 2 for clear (7), 3
        // for daily (8), 4 for catch (9) and 5 for the destroy types (10 to 17). The second
        // argument, type + 1, is the value isMissionSubTypeCorrent later matches.
        switch (type)
        {
            case 0:
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
                // Example: type 3 with tier 2 gives SetMission(1, 4, sprts[3],
                // collectMissionData.target[2], 0, coinsRewart[2], xpRewart[2], posInArray).
                subType = UnityEngine.Random.Range(0, collectMissionData.target.Length);
                missions.missions[posInArray].SetMission(1, (type + 1), sprts[type], collectMissionData.target[subType],
                    0, collectMissionData.coinsRewart[subType], collectMissionData.xpRewart[subType], posInArray);
                break;
            case 7:
                subType = UnityEngine.Random.Range(0, clearMissionData.target.Length);
                missions.missions[posInArray].SetMission(2, (type + 1), sprts[type],
                    clearMissionData.target[subType], 0, clearMissionData.coinsRewart[subType], clearMissionData.xpRewart[subType], posInArray);
                break;
            case 8:
                // The daily mission has one fixed tier at index 0 and is the only mission passed 1
                // as the fifth argument.
                missions.missions[posInArray].SetMission(3, (type + 1), sprts[type],
                    dailyMissionData.target[0], 1, dailyMissionData.coinsRewart[0], dailyMissionData.xpRewart[0], posInArray);
                break;
            case 9:
                subType = UnityEngine.Random.Range(0, catchMissionData.target.Length);
                missions.missions[posInArray].SetMission(4, (type + 1), sprts[type],
                    catchMissionData.target[subType], 0, catchMissionData.coinsRewart[subType], catchMissionData.xpRewart[subType], posInArray);
                break;
            // Types 10 to 17 share category 5 and differ only in their data array, sprite and type
            // + 1.
            case 10:
                subType = UnityEngine.Random.Range(0, destroyBoxMissionData.target.Length);
                missions.missions[posInArray].SetMission(5, (type + 1), sprts[type],
                    destroyBoxMissionData.target[subType], 0, destroyBoxMissionData.coinsRewart[subType], destroyBoxMissionData.xpRewart[subType], posInArray);
                break;
            case 11:
                subType = UnityEngine.Random.Range(0, destroyStoneMissionData.target.Length);
                missions.missions[posInArray].SetMission(5, (type + 1), sprts[type],
                    destroyStoneMissionData.target[subType], 0, destroyStoneMissionData.coinsRewart[subType], destroyStoneMissionData.xpRewart[subType], posInArray);
                break;
            case 12:
                subType = UnityEngine.Random.Range(0, destroyCakeMissionData.target.Length);
                missions.missions[posInArray].SetMission(5, (type + 1), sprts[type],
                    destroyCakeMissionData.target[subType], 0, destroyCakeMissionData.coinsRewart[subType], destroyCakeMissionData.xpRewart[subType], posInArray);
                break;
            case 13:
                subType = UnityEngine.Random.Range(0, destroySpreaderMissionData.target.Length);
                missions.missions[posInArray].SetMission(5, (type + 1), sprts[type],
                    destroySpreaderMissionData.target[subType], 0, destroySpreaderMissionData.coinsRewart[subType], destroySpreaderMissionData.xpRewart[subType], posInArray);
                break;
            case 14:
                subType = UnityEngine.Random.Range(0, destroyPotMissionData.target.Length);
                missions.missions[posInArray].SetMission(5, (type + 1), sprts[type],
                    destroyPotMissionData.target[subType], 0, destroyPotMissionData.coinsRewart[subType], destroyPotMissionData.xpRewart[subType], posInArray);
                break;
            case 15:
                subType = UnityEngine.Random.Range(0, destroySlimeMissionData.target.Length);
                missions.missions[posInArray].SetMission(5, (type + 1), sprts[type],
                    destroySlimeMissionData.target[subType], 0, destroySlimeMissionData.coinsRewart[subType], destroySlimeMissionData.xpRewart[subType], posInArray);
                break;
            case 16:
                subType = UnityEngine.Random.Range(0, destroyCarpetMissionData.target.Length);
                missions.missions[posInArray].SetMission(5, (type + 1), sprts[type],
                    destroyCarpetMissionData.target[subType], 0, destroyCarpetMissionData.coinsRewart[subType], destroyCarpetMissionData.xpRewart[subType], posInArray);
                break;
            case 17:
                subType = UnityEngine.Random.Range(0, destroyCageMissionData.target.Length);
                missions.missions[posInArray].SetMission(5, (type + 1), sprts[type],
                    destroyCageMissionData.target[subType], 0, destroyCageMissionData.coinsRewart[subType], destroyCageMissionData.xpRewart[subType], posInArray);
                break;
        }

    }

    /// <summary>
    /// Returns false as soon as any slot holds the given type and true when none does;
    /// CreateMission rejects a type that fails this check.
    /// </summary>
    private bool isMissionSubTypeCorrent(int subType)
    {
        foreach (Mission m in missions.missions)
        {
            // Slots store type + 1, so a query for type 8 is matched against a stored subType of
            // 9.
            if ((subType + 1) == (int)m.GetMissionData().subType)
                return false;
        }
        return true;
    }

    /// <summary>
    /// The index is a mission type, the same indexing CreateMission uses, and an out-of-range value
    /// throws.
    /// </summary>
    public Sprite GetSpriteByIndex(int index)
    {
        return sprts[index];
    }
}
