// Stand-in for the Unity engine: coroutines and what they can wait on, resumed by StandIn.Frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Something a coroutine yields; it is resumed once this stops waiting.</summary>
    public class YieldInstruction
    {
        internal virtual bool keepWaiting => false;
    }

    /// <summary>Resumed in the coroutine step of the frame (after Update), even the frame it was yielded in.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitUntil : YieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        internal override bool keepWaiting => !_predicate();
    }

    /// <summary>Scene loads here finish at once, so an operation is always done.</summary>
    public class AsyncOperation : YieldInstruction { }

    // Waits while the condition holds (a tween's WaitForCompletion).
    internal sealed class WaitWhile : YieldInstruction
    {
        private readonly Func<bool> _condition;
        internal WaitWhile(Func<bool> condition) { _condition = condition; }
        internal override bool keepWaiting => _condition();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _wait;
        private int _waitFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            _stack.Push(routine);
        }

        internal override bool keepWaiting => !done;

        // yield null (or any other value) waits for the next frame; a nested IEnumerator runs inside this one.
        internal bool Ready()
        {
            if (_wait is WaitForEndOfFrame) return true;
            if (_wait is YieldInstruction y) return !y.keepWaiting;
            return Time.frameCount > _waitFrame;
        }

        internal void Step()
        {
            while (!done && _stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        _stack.Pop();
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (top.Current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _wait = top.Current;
                _waitFrame = Time.frameCount;
                return;
            }
            done = true;
        }
    }
}
