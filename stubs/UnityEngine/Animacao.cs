// Stand-in for UnityEngine (the Unity engine) and UnityEngine.Audio: AudioSource, AudioClip,
// AudioMixerGroup, Animator and HumanBodyBones as data holders (nothing plays or animates).
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public partial class AudioMixerGroup : Object
    {
    }
}

namespace UnityEngine
{
    public sealed partial class AudioClip : Object
    {
        private float[] m_dados = Array.Empty<float>();
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new() { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_dados = new float[lengthSamples * channels] };
        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, m_dados, offsetSamples * channels, Math.Min(data.Length, m_dados.Length - offsetSamples * channels));
            return true;
        }
    }

    public partial class AudioSource : Behaviour
    {
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float pitch { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        /// <summary>
        /// This body is empty, so nothing plays. Unity plays the clip once, scaled by volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg = 1, RightUpperLeg = 2, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5, RightFoot = 6,
        Spine = 7, Chest = 8, Neck = 9, Head = 10, LeftShoulder = 11, RightShoulder = 12, LeftUpperArm = 13, RightUpperArm = 14,
        LeftLowerArm = 15, RightLowerArm = 16, LeftHand = 17, RightHand = 18, LeftToes = 19, RightToes = 20, LeftEye = 21, RightEye = 22,
        Jaw = 23, UpperChest = 54, LastBone = 55,
    }

    public partial class Avatar : Object
    {
        public bool isHuman { get; set; } = true;
    }

    public partial class Animator : Behaviour
    {
        private readonly Dictionary<HumanBodyBones, Transform> m_ossos = new();

        public float speed { get; set; } = 1f;
        public Avatar avatar { get; set; }
        public bool isHuman => avatar == null || avatar.isHuman;

        /// <summary>The bone's transform: the one set by <see cref="DefinirOsso"/>, else a child named after the bone.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (m_ossos.TryGetValue(humanBoneId, out Transform t) && t != null) return t;
            foreach (Transform f in GetComponentsInChildren<Transform>(true))
                if (f.name == humanBoneId.ToString()) return f;
            return null;
        }

        /// <summary>
        /// This body is empty, so no state or pose advances. Unity's Animator.Update steps the
        /// animation by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
    }
}
