/// <summary>
/// pTween update method names; each value is the name of the pTween method it calls.
/// </summary>
public static class pTweenType
{
	public const string ptuLocalScale = "ptuLocalScale";
	public const string ptuLocalPosition = "ptuLocalPosition";
	public const string ptuPosition = "ptuPosition";
	public const string ptuMeshColor = "ptuMeshColor";
}
