/// <summary>
/// Marks the Blade type for Enemy.ComponentToType; it moves as the base Enemy does.
/// </summary>
public class BladeEnemy : Enemy
{
}
