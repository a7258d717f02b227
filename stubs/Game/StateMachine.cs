// Stand-in for the state machine library bundled with the host game: a behaviour with one current state that runs
// the "<State>_Enter" method of its class when it enters a state.
using System;
using System.Reflection;
using UnityEngine;

namespace MonsterLove.StateMachine
{
    public class StateBehaviour : MonoBehaviour
    {
        private Enum current;

        public Enum GetState() => current;

        public void ChangeState(Enum newState)
        {
            current = newState;
            GetType().GetMethod(newState + "_Enter", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, null);
        }
    }
}
