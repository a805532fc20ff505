/// <summary>
/// Seaweed: background that stays for the whole level. It does nothing of its own; the board reads
/// its id to give goal fish on it a plus bonus (initializeSeaweedBonuses) and to clean ink standing
/// on it (checkClearOil).
/// </summary>
public class MobSeaweed : MobBase
{
}
