using UnityEngine;
using System;

public class TILE {
	
	private const float	m_Dir = 10.0f;		//직선의 기준 비용
	private const float m_Dia = 14.0f;		// 대각선 기준 비용

	private Vector2 m_Pos;			// 타일 좌표
	private TILE m_Parent;			// 부모 타일
	private float m_F;				// 총 비용
	private float	m_G;			// 출발점에서 현재까지의 이동 비용
	private float m_H;				// 목표까지의 예상 이동 비용

	// 출발지 타일을 만들고 계산
	public TILE(Vector2 pos, Vector2 des)
	{
		m_Pos = pos;
		m_Parent = null;
		m_G = 0;
		// Manhattan distance times straight cost: target 3 across, 4 up gives 70.
		m_H = (Math.Abs(des.x - pos.x) + Math.Abs(des.y - pos.y)) * m_Dir;
		m_F = m_G + m_H;
	}

	// 일반적인 타일 만들기
	public TILE(TILE parent, Vector2 pos, Vector2 des)
	{
		m_Pos = pos;
		m_Parent = parent;

		// Both coordinates change only on a diagonal step, costing 14 instead of 10.
		if(parent.Pos.x != pos.x && parent.Pos.y != pos.y)		//대각선 이동
			m_G = parent.G + m_Dia;
		else
			m_G = parent.G + m_Dir;

		m_H = (Math.Abs(des.x - pos.x) + Math.Abs(des.y - pos.y)) * m_Dir;
		m_F = m_G + m_H;
	}

	public float	G
	{
		get	{ return m_G; }
	}

	public float	H
	{
		get	{ return m_H; }
	}

	public float	F
	{
		get	{ return m_F; }
	}

	public Vector2	Pos
	{
		get	{ return m_Pos; }
	}

	public string	Key
	{
		// Same position gives same key, e.g. "3_4".
		get	{ return m_Pos.x + "_" + m_Pos.y; }
	}

	public TILE		Parent
	{
		get	{ return m_Parent; }
	}
}
