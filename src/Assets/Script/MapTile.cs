using UnityEngine;

public class MapTile : MonoBehaviour {
	
	private const int m_MapX = 58;
	private const int m_MapY = 38;
	private const int m_Size = 50;
	
	/// <summary>
	/// -1425 is the centre of column 0: -(58*50)/2 + 50/2.
	/// </summary>
	public static int StartXpos()
	{
		//맵 x크기 * 타일 크기 /2 + 타일크기/2;
		return -1425;
	}
	
	public static int StartYpos()
	{
		//맵 y크기 * 타일 크기 /2 - 타일 크기/2;
		return 925;
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public static Vector3 GetPos(Vector2 pos)
	{
		Vector3 ret;
		
		ret.x = StartXpos() + pos.x * m_Size;
		ret.y = StartYpos() - pos.y * m_Size;
		// Depth follows the row, so lower rows draw in front; row 3 gives z -3.5.
		ret.z = -(pos.y+0.5f);
		
		return ret;
	}
	
	public static Vector3 GetPosFromWork(Vector2 pos, int id = 0)
	{
		Vector3 ret;
		
		ret.x = StartXpos() + pos.x * m_Size;
		ret.y = StartYpos() - pos.y * m_Size;
		// id*0.001 separates objects on the same row without reaching the next row's depth.
		ret.z = -(pos.y+0.5f+(float)id*0.001f);
		
		return ret;
	}
	
	public static Vector2 GetTile(Vector3 pos)
	{
		float x = pos.x - StartXpos();
		float y = StartYpos() - pos.y;
		// This is the inverse of GetPos: (-1325, 775) gives tile (2,3).
		return new Vector2((int)(x/(float)m_Size), (int)(y/(float)m_Size));
	}
}
