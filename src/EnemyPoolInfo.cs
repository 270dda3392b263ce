/// <summary>
/// What EnemyManager hands to each enemy pool: the player the enemies go after.
/// </summary>
public class EnemyPoolInfo : PoolInfo
{
    public CharacterSimple player;

    public EnemyPoolInfo(CharacterSimple player)
    {
        this.player = player;
    }
}
