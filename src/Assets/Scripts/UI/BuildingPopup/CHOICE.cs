// the product, slot and worker picked in a production box (a struct: the boxes set its members on a field never assigned)
public struct CHOICE
{
	/// <summary>
	/// product_id holds a tool id, and slot indexes ProductBox's slot list.
	/// </summary>
	public int product_id;
	public int slot;
	public Worker worker;
}
