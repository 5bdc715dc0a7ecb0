// Stand-in for the game's own types that the plug-in reaches: interaction, camera, sound player,
// static references, language setting and the level's landmarks. The host creates them.
using UnityEngine;
using UnityEngine.Audio;

public interface IInteractible
{
    bool IsInteractible(Character interactor);
    void Interact(Character interactor);
    void HoverEnter();
    void HoverExit();
    Vector3 Center();
    Transform GetTransform();
    string GetInteractionText();
    string GetName();
}

public interface IInteractibleConstant : IInteractible
{
    bool holdOnFinish { get; }
    bool IsConstantlyInteractable(Character interactor);
    float GetInteractTime(Character interactor);
    void Interact_CastFinished(Character interactor);
    void CancelCast(Character interactor);
    void ReleaseInteract(Character interactor);
}

/// <summary>The player's interaction; distance is its reach in metres.</summary>
public class Interaction : MonoBehaviour
{
    public static Interaction instance;

    public float distance = 2f;

    void Awake()
    {
        instance = this;
    }
}

public class MainCamera : MonoBehaviour
{
    public static MainCamera instance;

    void Awake()
    {
        instance = this;
    }
}

public class SFX_Player : MonoBehaviour
{
    public AudioMixerGroup defaultMixerGroup;
}

public class StaticReferences : Zorro.Core.SingletonAsset<StaticReferences>
{
    public AudioMixerGroup masterMixerGroup;
}

namespace Zorro.Core
{
    public class SingletonAsset<T> : ScriptableObject where T : SingletonAsset<T>
    {
        public static T Instance { get; set; }
    }
}

/// <summary>The game's language setting.</summary>
public class LocalizedText : MonoBehaviour
{
    public enum Language { English, French, German }

    public static Language CURRENT_LANGUAGE = Language.English;
}

public class Campfire : MonoBehaviour
{
}

public class AirportCheckInKiosk : MonoBehaviour
{
}
