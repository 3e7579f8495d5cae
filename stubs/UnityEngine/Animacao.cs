// Stand-in for UnityEngine (the Unity engine) and UnityEngine.Audio: AudioSource, AudioClip,
// AudioMixerGroup, Animator and HumanBodyBones as data holders (nothing plays or animates).
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public partial class AudioMixer : Object { }

    public partial class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public sealed partial class AudioClip : Object
    {
        private float[] m_dados = Array.Empty<float>();
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new() { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_dados = new float[lengthSamples * channels] };
        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, m_dados, offsetSamples * channels, Math.Min(data.Length, m_dados.Length - offsetSamples * channels));
            return true;
        }
        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(m_dados, offsetSamples * channels, data, 0, Math.Min(data.Length, m_dados.Length - offsetSamples * channels));
            return true;
        }
    }

    public partial class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool mute { get; set; }
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public float time { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip != null;
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void UnPause() => isPlaying = clip != null;
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }

    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg = 1, RightUpperLeg = 2, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5, RightFoot = 6,
        Spine = 7, Chest = 8, Neck = 9, Head = 10, LeftShoulder = 11, RightShoulder = 12, LeftUpperArm = 13, RightUpperArm = 14,
        LeftLowerArm = 15, RightLowerArm = 16, LeftHand = 17, RightHand = 18, LeftToes = 19, RightToes = 20, LeftEye = 21, RightEye = 22,
        Jaw = 23, UpperChest = 54, LastBone = 55,
    }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public partial class RuntimeAnimatorController : Object { }

    public partial class Avatar : Object
    {
        public bool isHuman { get; set; } = true;
        public bool isValid => true;
    }

    public partial struct AnimatorStateInfo
    {
        public int fullPathHash { get; set; }
        public int shortNameHash { get; set; }
        public int tagHash { get; set; }
        public float normalizedTime { get; set; }
        public float length { get; set; }
        public float speed { get; set; }
        public bool loop { get; set; }
        public bool IsName(string name) => Animator.StringToHash(name) == shortNameHash || Animator.StringToHash(name) == fullPathHash;
        public bool IsTag(string tag) => Animator.StringToHash(tag) == tagHash;
    }

    public partial class Animator : Behaviour
    {
        private readonly Dictionary<int, object> m_parametros = new();
        private readonly Dictionary<HumanBodyBones, Transform> m_ossos = new();

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public Avatar avatar { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public bool isHuman => avatar == null || avatar.isHuman;
        public bool isInitialized => true;
        public bool logWarnings { get; set; }
        public bool keepAnimatorStateOnDisable { get; set; }
        public int layerCount => 1;
        public Vector3 deltaPosition => Vector3.zero;
        public Quaternion deltaRotation => Quaternion.identity;

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = 0;
                foreach (char c in name ?? "") h = h * 31 + c;
                return h;
            }
        }

        /// <summary>The bone's transform: the one set by <see cref="DefinirOsso"/>, else a child named after the bone.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (m_ossos.TryGetValue(humanBoneId, out Transform t) && t != null) return t;
            foreach (Transform f in GetComponentsInChildren<Transform>(true))
                if (f.name == humanBoneId.ToString()) return f;
            return null;
        }
        /// <summary>Stand-in only: maps a human bone to a transform of the rig.</summary>
        public void DefinirOsso(HumanBodyBones osso, Transform t) => m_ossos[osso] = t;

        private T Ler<T>(int id, T padrao) => m_parametros.TryGetValue(id, out object v) && v is T t ? t : padrao;
        public void SetFloat(string name, float value) => m_parametros[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_parametros[id] = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => SetFloat(id, value);
        public float GetFloat(string name) => Ler(StringToHash(name), 0f);
        public float GetFloat(int id) => Ler(id, 0f);
        public void SetBool(string name, bool value) => m_parametros[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => m_parametros[id] = value;
        public bool GetBool(string name) => Ler(StringToHash(name), false);
        public bool GetBool(int id) => Ler(id, false);
        public void SetInteger(string name, int value) => m_parametros[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => m_parametros[id] = value;
        public int GetInteger(string name) => Ler(StringToHash(name), 0);
        public int GetInteger(int id) => Ler(id, 0);
        public void SetTrigger(string name) => m_parametros[StringToHash(name)] = true;
        public void SetTrigger(int id) => m_parametros[id] = true;
        public void ResetTrigger(string name) => m_parametros.Remove(StringToHash(name));
        public void ResetTrigger(int id) => m_parametros.Remove(id);
        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) => m_estado = new AnimatorStateInfo { shortNameHash = StringToHash(stateName), fullPathHash = StringToHash(stateName), normalizedTime = normalizedTime, speed = 1f, length = 1f };
        public void CrossFade(string stateName, float normalizedTransitionDuration) => Play(stateName);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) => Play(stateName);
        private AnimatorStateInfo m_estado;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_estado;
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;
        public float GetLayerWeight(int layerIndex) => 1f;
        public void SetLayerWeight(int layerIndex, float weight) { }
        public void Update(float deltaTime) { }
        public void Rebind() { }
    }
}
