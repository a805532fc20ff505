/// <summary>
/// The pig is brought down and collected like the sheep.
/// </summary>
public class MobPig : MobSheep
{
}
