/*
 * GameHost plays the game and mod loader around the plug-in. The static constructor builds the
 * audio mixer, material and font once per process. Each instance resets the network and language
 * state, creates the persistent world objects, then the loader object that carries Plugin.
 * LoadAirport and LoadIsland load a scene, add landmarks after the load, and run 1.5 s of frames
 * before reading RouletteTable.Registry. Hold and StandAt drive the player, and Dispose tears
 * everything down.
 */
using System;
using System.Linq;
using PeakRoulette.Table;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace PeakRoulette.Example
{
    /// <summary>
    /// The host's part: what the mod loader and the game do around the plug-in. Used by the example
    /// and by the tests.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        /// <summary>
        /// Run advances time in steps of this size, so every simulated duration is a multiple of 50
        /// ms.
        /// </summary>
        public const float FrameSeconds = 0.05f;

        readonly GameObject _loader;
        public readonly Character Character;
        public readonly MainCamera Camera;
        public readonly Interaction Interaction;
        readonly GameObject[] _world;

        /// <summary>The game's assets, loaded once per process: mixer, furniture material, font.</summary>
        public static readonly AudioMixerGroup SfxGroup;

        static GameHost()
        {
            var mixer = new AudioMixer("GameMixer");
            mixer.SetFloat("SFXVolume", 0f);
            var master = new AudioMixerGroup(mixer, "Master");
            SfxGroup = new AudioMixerGroup(mixer, "SFX");
            // The master group goes into the singleton, while the SFX group is kept in SfxGroup
            // and given to the sound player.
            StaticReferences.Instance = new StaticReferences { masterMixerGroup = master };
            new Material(Shader.Find("W/Peak_Standard")) { name = "M_Airport_Kiosk_Wood" };
            new TMP_FontAsset { name = "DarumaDropOne-Regular SDF" };
        }

        public GameHost()
        {
            // These are static, so they outlast a previous host. With InRoom false, RaiseEvent
            // returns false and records nothing in Sent.
            PhotonNetwork.InRoom = false;
            PhotonNetwork.IsMasterClient = false;
            PhotonNetwork.LocalPlayer = new Player(1, "Alice");
            PhotonNetwork.Sent.Clear();
            LocalizedText.CURRENT_LANGUAGE = LocalizedText.Language.English;

            var sfx = World("SFX_Player").AddComponent<SFX_Player>();
            sfx.defaultMixerGroup = SfxGroup;
            Interaction = World("Interaction").AddComponent<Interaction>();
            Camera = World("MainCamera").AddComponent<MainCamera>();
            Character = World("Character").AddComponent<Character>();
            Character.localCharacter = Character;
            _world = new[] { sfx.gameObject, Interaction.gameObject, Camera.gameObject, Character.gameObject };

            // The mod loader's object, which the plug-in lives on.
            _loader = new GameObject("BepInEx_Manager");
            // Single scene loads leave DontDestroyOnLoad objects alone, so the plug-in survives
            // LoadAirport and LoadIsland.
            UnityEngine.Object.DontDestroyOnLoad(_loader);
            _loader.AddComponent<Plugin>();
        }

        static GameObject World(string name)
        {
            var go = new GameObject(name);
            UnityEngine.Object.DontDestroyOnLoad(go);
            return go;
        }

        public void Run(float seconds)
        {
            // The 1e-4 margin absorbs float drift in t. Run(1.5f) gives 30 frames and Run(0) gives
            // none, and a rounding residue never adds an extra frame.
            for (float t = 0f; t < seconds - 1e-4f; t += FrameSeconds)
                EngineLoop.RunFrame(FrameSeconds);
        }

        /// <summary>Loads the airport with its check-in kiosk and waits for the table.</summary>
        public RouletteTable LoadAirport()
        {
            SceneManager.LoadScene("Airport", LoadSceneMode.Single);
            // The kiosk is created after LoadScene, because a Single load destroys root scene
            // objects. sceneLoaded therefore fires before it exists, and only the frames run
            // afterwards can find it.
            var kiosk = new GameObject("CheckInKiosk").AddComponent<AirportCheckInKiosk>();
            kiosk.transform.position = new Vector3(12f, 0f, -4f);
            Run(1.5f);
            // Null when no airport table was built.
            return RouletteTable.Registry.Values.FirstOrDefault(t => t.IsAirport);
        }

        /// <summary>Loads an island level with campfires at the given places; its tables by id.</summary>
        public RouletteTable[] LoadIsland(string sceneName, params Vector3[] campfires)
        {
            SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
            foreach (var place in campfires)
                new GameObject("Campfire").AddComponent<Campfire>().transform.position = place;
            Run(1.5f);
            // Empty when no table was built.
            return RouletteTable.Registry.Values.Where(t => !t.IsAirport).OrderBy(t => t.Id).ToArray();
        }

        /// <summary>Puts the camera at the player side of the table.</summary>
        public void StandAt(RouletteTable table)
        {
            // Local +z is the player side, so this is 1.2 m out from the table and 1.6 m up.
            Camera.transform.position = table.transform.TransformPoint(new Vector3(0f, 1.6f, 1.2f));
        }

        /// <summary>
        /// First throws if no bet spot, inactive ones included, has this key.
        /// </summary>
        public static BetSpot Spot(RouletteTable table, byte key) =>
            table.GetComponentsInChildren<BetSpot>(true).First(s => s.Key == key);

        public static WheelInteract Wheel(RouletteTable table) => table.GetComponentInChildren<WheelInteract>(true);

        /// <summary>The game's held interaction: hover, hold for the cast time, finish.</summary>
        public bool Hold(IInteractibleConstant target)
        {
            // Returns without hovering when the target refuses the character.
            if (!target.IsInteractible(Character))
                return false;
            target.HoverEnter();
            Run(target.GetInteractTime(Character));
            target.Interact_CastFinished(Character);
            target.HoverExit();
            return true;
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(_loader);
            // The loader goes first. The Empty load then clears scene objects, and the persistent
            // world objects are destroyed last.
            SceneManager.LoadScene("Empty", LoadSceneMode.Single);
            foreach (var go in _world)
                UnityEngine.Object.Destroy(go);
        }
    }
}
