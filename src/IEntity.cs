/// <summary>
/// A living thing: an alive check and integer damage.
/// </summary>
public interface IEntity
{
    bool IsAlive();
    void TakeDamage(int amount);
}
