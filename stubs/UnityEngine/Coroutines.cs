// Stand-in for Unity's yield instructions (no Unity on this machine): what a coroutine may yield and
// when the frame loop (Engine.cs) resumes it.
using System;
using System.Collections;
using System.IO;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal bool m_done;
        internal bool m_stopped;
        private object m_waitingOn;
        private float m_resumeTime;
        private int m_yieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
        }

        internal void Wait(object yielded)
        {
            m_waitingOn = yielded;
            m_yieldFrame = Time.frameCount;
            if (yielded is WaitForSeconds wait)
            {
                m_resumeTime = Time.time + wait.m_Seconds;
            }
        }

        /// <summary>Whether what it waits on is over; a plain yield waits for the next frame.</summary>
        internal bool Ready()
        {
            switch (m_waitingOn)
            {
                case WaitForSeconds _:
                    return Time.time >= m_resumeTime - 1e-5f && Time.frameCount > m_yieldFrame;
                case Coroutine nested:
                    return nested.m_done;
                case AsyncOperation op:
                    return op.isDone;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                default:
                    return Time.frameCount > m_yieldFrame;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        /// <summary>
        /// Progress here jumps straight from 0 to 1, whereas Unity reports values in between while
        /// the operation runs.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public void Reset() { }
    }

    /// <summary>Loads local files only (file:// URLs), at once; audio is read from a WAV file's header and data.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly string m_path;
        private byte[] m_bytes;

        public WWW(string url)
        {
            m_path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
            while (m_path.StartsWith("//"))
            {
                m_path = m_path.Substring(1);
            }
            try
            {
                m_bytes = File.ReadAllBytes(m_path);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public override bool keepWaiting { get { return false; } }

        public bool isDone { get { return true; } }

        public string error { get; private set; }

        public AudioClip GetAudioClip() { return AudioClip.FromWav(Path.GetFileNameWithoutExtension(m_path), m_bytes); }

        public void Dispose() { }
    }
}
