// an int held by reference (chief values, config counters)
public class MYDATA
{
	public int INT { get; set; }

	public MYDATA() {}

	public MYDATA(int value)
	{
		INT = value;
	}
}
