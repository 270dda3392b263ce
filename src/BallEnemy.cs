/// <summary>
/// Marks the Ball type for Enemy.ComponentToType; it moves as the base Enemy does.
/// </summary>
public class BallEnemy : Enemy
{
}
