// Stand-in for Unity's audio mixer (UnityEngine.Audio). Not Unity: a group only has a name.
namespace UnityEngine.Audio;

public sealed class AudioMixerGroup : Object
{
}
