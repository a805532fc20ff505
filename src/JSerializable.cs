/// <summary>
/// A record that writes its own JSON; Json.Serialize calls it for such objects.
/// </summary>
public interface JSerializable
{
	string Serialize();
}
