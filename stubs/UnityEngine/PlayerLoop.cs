// Stand-in for Unity's engine loop (UnityEngine): Time, and PlayerLoop, the one entry that the host's
// part calls to run physics steps and frames (Start, FixedUpdate, rigidbody integration, Update,
// coroutines, then the objects destroyed during the frame), since no engine runs here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public static class Time {
        public static float fixedDeltaTime { get; set; } = 1f / 60f;
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float time { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class PlayerLoop {
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static bool inFrame;

        /// <summary>
        /// Runs <paramref name="steps"/> physics steps, each followed by a frame of the same length:
        /// Start, FixedUpdate, rigidbody integration, then Update and the coroutines, and last the
        /// objects destroyed during the frame.
        /// </summary>
        public static void Step(int steps = 1) {
            for(int i = 0; i < steps; i++) {
                inFrame = true;
                var behaviours = LiveBehaviours();
                foreach(var b in behaviours) {
                    if(!b.started && b.isActiveAndEnabled) {
                        b.started = true;
                        b.Invoke("Start");
                    }
                }
                Time.deltaTime = Time.fixedDeltaTime;
                foreach(var b in LiveBehaviours()) {
                    if(b.isActiveAndEnabled) b.Invoke("FixedUpdate");
                }
                foreach(var body in GameObject.all.ToList().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Rigidbody>()).Where(r => r)) {
                    body.Integrate(Time.fixedDeltaTime);
                }
                Time.fixedTime += Time.fixedDeltaTime;
                Time.time += Time.fixedDeltaTime;
                Time.frameCount++;
                foreach(var b in LiveBehaviours()) {
                    // No LateUpdate is ever called, unlike Unity, which runs it after Update and
                    // the coroutines.
                    if(b.isActiveAndEnabled) b.Invoke("Update");
                }
                RunCoroutines();
                inFrame = false;
                Object.DestroyDoomed();
            }
        }

        static List<Behaviour> LiveBehaviours() =>
            GameObject.all.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>().ToList()).ToList();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            var coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        static void RunCoroutines() {
            foreach(var coroutine in coroutines.ToList()) {
                // If the owner is disabled but its object is still active, the coroutine pauses
                // here and goes on when the owner is enabled again; Unity keeps running it.
                if(coroutine.owner is null || coroutine.owner.isActiveAndEnabled) {
                    if(Ready(coroutine.waitingFor)) Advance(coroutine);
                }
                else if(coroutine.owner.destroyed || !coroutine.owner.gameObject.activeInHierarchy) {
                    coroutine.done = true;
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        static bool Ready(object waitingFor) {
            switch(waitingFor) {
                case float until: return Time.time >= until - 1e-5f;
                case AsyncOperation op: return op.isDone;
                case Coroutine c: return c.done;
                default: return true;
            }
        }

        /// <summary>Runs the coroutine up to its next yield that has to wait.</summary>
        static void Advance(Coroutine coroutine) {
            coroutine.waitingFor = null;
            while(coroutine.stack.Count > 0) {
                var top = coroutine.stack.Peek();
                if(!top.MoveNext()) {
                    coroutine.stack.Pop();
                    continue;
                }
                switch(top.Current) {
                    case null:
                        return;
                    case WaitForSeconds wait:
                        coroutine.waitingFor = Time.time + wait.seconds;
                        return;
                    case AsyncOperation op when !op.isDone:
                        coroutine.waitingFor = op;
                        return;
                    case AsyncOperation _:
                        continue;
                    case IEnumerator nested:
                        coroutine.stack.Push(nested);
                        continue;
                    case Coroutine other when !other.done:
                        coroutine.waitingFor = other;
                        return;
                    default:
                        return;
                }
            }
            coroutine.done = true;
        }
    }
}
