/*
 * Concrete, serializable subclasses of the generic UnityEvent, one per argument signature, so
 * fields of these types can be serialized and wired up in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class Events
{
    [System.Serializable] public class SingleFloat: UnityEvent<float>
    {
    }

    [System.Serializable] public class DoubleFloat: UnityEvent<float, float>
    {
    }

    [System.Serializable] public class FloatBool: UnityEvent<float, bool>
    {
    }

    [System.Serializable] public class DoubleVector3: UnityEvent<Vector3, Vector3>
    {
    }

    [System.Serializable] public class SingleVector3: UnityEvent<Vector3>
    {
    }
}
