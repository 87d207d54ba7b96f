public class Res
{
	// server result code
	public enum RET
	{
		/// <summary>
		/// Any other result code still casts to RET, just without a name.
		/// </summary>
		SUCCESS = 0,
	}
}
