/*
 * Maps each viewer to the character they control; npcCharacters holds characters no viewer
 * controls. When a viewer is first seen, InitPlayer takes the first NPC in the list or
 * instantiates a new character from a prefab. It then hands control to the viewer and names the
 * object after their nickname. Later chat messages from that viewer go to the same character.
 * Lookups work by Viewer or by nickname.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SysaFen.Game.ViewerTown;

public class SocietyManagement : Singleton<SocietyManagement> {
    [Header("References")]
    [SerializeField]
    private CharacterSpawn characterSpawn;
    [SerializeField]
    private CharacterManager[] characterPrefabs;
    [SerializeField]
    private Transform characterContainer;
    [SerializeField]
    private CharSelectionType charSelectionType;

    private Dictionary<Viewer, CharacterManager> activePlayers = new Dictionary<Viewer, CharacterManager>();
    private List<CharacterManager> npcCharacters = new List<CharacterManager>();

    /// <summary>
    /// Counts viewer-controlled and uncontrolled characters together.
    /// </summary>
    public int CitizenCount { get { return activePlayers.Count + npcCharacters.Count; } }
    public int ActivePlayerCount { get { return activePlayers.Count; } }
    public Viewer[] Players { get { return activePlayers.Keys.ToArray(); } }

    private enum CharSelectionType {
        Random,
        InOrder
    }

    /// <summary>
    /// Gives every viewer in subsAndMods a character; repeated viewers are ignored by InitPlayer.
    /// </summary>
    public void Init(int numViewers, Viewer[] subsAndMods) {
        foreach (Viewer viewer in subsAndMods) {
            InitPlayer(viewer);
        }
    }

    /// <summary>
    /// A viewer not yet mapped gets a character, and TriggerEvents runs only on that first
    /// sighting. A message is forwarded only if it is non-empty.
    /// </summary>
    public void HandleViewerUpdate(Viewer viewer, string message = null) {
        if (viewer == null) return;
        CharacterManager characterManager = null;
        if (!activePlayers.TryGetValue(viewer, out characterManager)) {
            characterManager = InitPlayer(viewer);
            viewer.TriggerEvents();
        }

        if (!string.IsNullOrEmpty(message) && characterManager != null) {
            characterManager.HandleInput(viewer, message);
        }
    }

    private CharacterManager InitPlayer(Viewer viewer) {
        CharacterManager res;
        // Returning the existing mapping stops a second character being made for the same viewer.
        if (activePlayers.TryGetValue(viewer, out res)) { return res; }

        CharacterManager character = null;

        if (npcCharacters.Count == 0) { // if there are no NPCs to take control of instantiate below
            character = InitNPC(viewer);
        } else {
            // get NPC from list and remove it from list or array.
            character = npcCharacters[0];
            npcCharacters.Remove(character);
        }

        character.TakeControl(viewer);
        activePlayers.Add(viewer, character);
        character.gameObject.name = viewer.Nickname;
        return character;
    }

    /// <summary>
    /// Instantiate NPC character
    /// </summary>
    private CharacterManager InitNPC(Viewer spawningViewer = null) {
        CharacterManager prefab = null;
        switch (charSelectionType) {
            // Any unknown selection type falls through to Random.
            default:
            case CharSelectionType.Random: prefab = characterPrefabs[Random.Range(0, characterPrefabs.Length)]; break;
            // Cycles through prefabs by the current citizen count; with 3 prefabs and 4 citizens
            // it picks index 1.
            case CharSelectionType.InOrder: prefab = characterPrefabs[(activePlayers.Count + npcCharacters.Count) % characterPrefabs.Length]; break;
        }

        var spawnPos = characterSpawn.GetSpawnPosition(spawningViewer);

        var cm = Instantiate(prefab, spawnPos, Quaternion.identity);
        cm.Initialize();
        cm.transform.parent = characterContainer;

        cm.gameObject.name = "NPC";
        return cm;
    }

    public bool GetCharacterManager(Viewer viewer, out CharacterManager manager) {
        if (activePlayers.TryGetValue(viewer, out manager)) {
            return true;
        }
        else {
            manager = null;
            return false;
        }
    }

    public bool GetCharacterManager(string nickname, out CharacterManager manager) {
        if (!string.IsNullOrEmpty(nickname)) {
            // Matches nicknames case-insensitively by lowering both sides, and the first match
            // found wins.
            Viewer viewer = activePlayers.Keys.FirstOrDefault(x => x.Nickname.ToLower() == nickname.ToLower());
            if (viewer != null) {
                if (activePlayers.TryGetValue(viewer, out manager)) {
                    return true;
                }
            }
        }
        manager = null;
        return false;
    }
}
