using UnityEngine;

/// <summary>
/// Told by an enemy when the enemy is hit by it, with where the enemy was and which enemy it was.
/// </summary>
public interface ImpactReceiver
{
    void ReceiveSentImpact(Vector3 senderPos, Transform sender);
}
