/*
 * Poses a transform-per-bone hierarchy from decoded MDL clips in each LateUpdate. Play sets the
 * current clip. When a clip is already playing and fade is above zero, Play keeps that clip as the
 * previous one to crossfade from. LateUpdate then advances both clip clocks, fires events crossed
 * since the last frame, samples the two neighbouring keyframes of each clip with Sample, and
 * writes the blended local position and rotation into bones. Until Model, a current clip and bones
 * are all set, LateUpdate returns without touching any bone.
 */
using System;
using UnityEngine;

namespace CryOfFearMonsters.GoldSrc
{
    /// <summary>
    /// Drives a bone-per-child transform hierarchy with a decoded MDL sequence.
    /// Blends between clips with a short crossfade from the previous clip, interpolates frames,
    /// and fires animation events through a callback.
    /// </summary>
    public sealed class MdlAnimator : MonoBehaviour
    {
        /// <summary>
        /// Raised for each clip event whose frame is crossed, including frame-0 events when a clip
        /// starts; nothing is raised while no handler is attached.
        /// </summary>
        public event Action<MdlModel.Clip, MdlFile.Event> OnAnimEvent;

        /// <summary>
        /// Entries may be null and are then skipped; entries beyond the model's bone count are
        /// ignored.
        /// </summary>
        public Transform[] bones;   // same order/count as Model.Bones
        public string modelKey;     // MonsterAssets key, resolved in Awake
        public MdlModel Model { get; private set; }

        /// <summary>
        /// _prev is the clip being faded out and is null whenever no crossfade is running.
        /// </summary>
        private MdlModel.Clip _cur, _prev;
        private float _curTime, _prevTime;
        private bool _curLoop, _prevLoop;
        /// <summary>
        /// _fade counts seconds since the crossfade began and is compared against _fadeDuration.
        /// </summary>
        private float _fade, _fadeDuration;

        public bool Paused;
        /// <summary>
        /// Scales clip time only; crossfade progress uses the unscaled frame time.
        /// </summary>
        public float Speed = 1f;

        public MdlModel.Clip Current => _cur;
        public float CurrentTime => _curTime;
        /// <summary>
        /// True once a non-looping clip's playhead reaches its last frame, e.g. a 30-frame clip at
        /// 15 fps finishes at 29/15 ≈ 1.93 s; looping clips never finish.
        /// </summary>
        public bool Finished => _cur != null && !_curLoop && (_curTime * _cur.Fps) >= _cur.Frames - 1;

        /// <summary>Idempotent model resolve.</summary>
        public void Init()
        {
            // If Model is still null, a later call tries the lookup again.
            if (Model != null) return;
            Model = MonsterAssets.GetModel(modelKey);
        }

        private void Awake()
        {
            Init();
        }

        public void Play(MdlModel.Clip clip, bool loop, float fade = 0.15f, bool restart = false)
        {
            if (clip == null) return;
            // Asking again for the running clip with the same loop flag keeps its playhead unless
            // restart is set.
            if (!restart && clip == _cur && _curLoop == loop) return;
            // A crossfade always starts from the clip that is current now, so a clip still fading
            // out from an earlier switch is dropped.
            if (_cur != null && fade > 0f)
            {
                _prev = _cur;
                _prevTime = _curTime;
                _prevLoop = _curLoop;
                _fade = 0f;
                _fadeDuration = fade;
            }
            else _prev = null;

            _cur = clip;
            _curLoop = loop;
            _curTime = 0f;
            // Starting just below zero lets events on frame 0 pass the strict
            // greater-than-fromFrame test.
            FireEvents(_cur, -0.001f, 0f, loop); // frame 0 events on clip entry
        }

        private void LateUpdate()
        {
            if (Model == null || _cur == null || bones == null) return;

            // Paused freezes both clip clocks, but the crossfade timer below keeps running on
            // Time.deltaTime.
            float dt = Paused ? 0f : Time.deltaTime * Speed;
            float prevFrame = _curTime * _cur.Fps;
            _curTime += dt;
            float frame = _curTime * _cur.Fps;
            // Clamping stops a finished one-shot clip from re-firing events, because once the
            // clamped frame stops rising it is no longer greater than prevFrame. Looping clips
            // pass raw, ever-growing frame numbers, which FireEvents wraps.
            if (!_curLoop) frame = Mathf.Min(frame, _cur.Frames - 1);
            if (frame > prevFrame) FireEvents(_cur, prevFrame, frame, _curLoop);

            if (_prev != null)
            {
                _prevTime += dt;
                _fade += Time.deltaTime;
                // Ending the fade here sets blend to 1, so this frame already shows only the
                // current clip.
                if (_fade >= _fadeDuration) _prev = null;
            }

            int bc = Model.BoneCount;
            // Blend weight 0 means all previous clip and 1 means all current clip.
            float blend = _prev != null ? Mathf.Clamp01(_fade / _fadeDuration) : 1f;
            Sample(_cur, _curTime, _curLoop, out int a, out int b, out float ta);
            int pa = 0, pb = 0;
            float pt = 0f;
            if (_prev != null) Sample(_prev, _prevTime, _prevLoop, out pa, out pb, out pt);

            for (int i = 0; i < bc && i < bones.Length; i++)
            {
                Transform bone = bones[i];
                if (bone == null) continue;
                // Keyframes are stored frame-major with bc entries per frame, so bone i of frame a
                // sits at a*bc+i.
                Vector3 pos = Vector3.LerpUnclamped(_cur.Pos[a * bc + i], _cur.Pos[b * bc + i], ta);
                Quaternion rot = Quaternion.SlerpUnclamped(_cur.Rot[a * bc + i], _cur.Rot[b * bc + i], ta);
                if (_prev != null)
                {
                    Vector3 ppos = Vector3.LerpUnclamped(_prev.Pos[pa * bc + i], _prev.Pos[pb * bc + i], pt);
                    Quaternion prot = Quaternion.SlerpUnclamped(_prev.Rot[pa * bc + i], _prev.Rot[pb * bc + i], pt);
                    pos = Vector3.Lerp(ppos, pos, blend);
                    rot = Quaternion.Slerp(prot, rot, blend);
                }
                bone.localPosition = pos;
                bone.localRotation = rot;
            }
        }

        /// <summary>
        /// Turns a clip time into two keyframe indices and the fraction between them. Looping wraps
        /// over a span of Frames-1: with 5 frames the span is 4, and time*Fps 5.5 gives a=1, b=2,
        /// t=0.5. Non-looping clamps, so 4.0 gives a=b=4, t=0. Clips with one frame or none yield
        /// frame 0.
        /// </summary>
        private static void Sample(MdlModel.Clip clip, float time, bool loop, out int a, out int b, out float t)
        {
            int frames = clip.Frames;
            if (frames <= 1)
            {
                a = b = 0;
                t = 0f;
                return;
            }
            float f = time * clip.Fps;
            if (loop)
            {
                float span = frames - 1;
                f %= span;
                // % keeps the sign of a negative time, so this folds the result back into [0,
                // span).
                if (f < 0f) f += span;
            }
            else f = Mathf.Clamp(f, 0f, frames - 1);
            a = Mathf.FloorToInt(f);
            b = Mathf.Min(a + 1, frames - 1);
            t = f - a;
        }

        // looping clips wrap event frames
        private void FireEvents(MdlModel.Clip clip, float fromFrame, float toFrame, bool loop)
        {
            if (OnAnimEvent == null || clip.Events == null || clip.Events.Length == 0) return;
            // One-shot clips, and looping clips too short to wrap, fire each event whose frame
            // lies in (fromFrame, toFrame].
            if (!loop || clip.Frames <= 1)
            {
                foreach (MdlFile.Event ev in clip.Events)
                    if (ev.Frame > fromFrame && ev.Frame <= toFrame)
                        OnAnimEvent(clip, ev);
                return;
            }
            float span = clip.Frames - 1;
            foreach (MdlFile.Event ev in clip.Events)
            {
                // For each event, finds the first repeat after fromFrame on the unwrapped timeline
                // and fires it if that repeat is not past toFrame. Example: span 10, event frame
                // 3, window 12.5–13.2 gives off 3, iMin 1 and cand 13, so the event fires. Each
                // event fires at most once per call.
                float off = ev.Frame % span;
                float iMin = Mathf.Floor((fromFrame - off) / span) + 1f; // first occurrence after fromFrame
                float cand = off + iMin * span;
                if (cand > fromFrame && cand <= toFrame) OnAnimEvent(clip, ev);
            }
        }
    }
}
