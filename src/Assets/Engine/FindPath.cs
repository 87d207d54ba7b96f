/*
 * Finds a path between grid positions by best-first search over tiles keyed "x_y". Search adds the
 * current tile's 3x3 block to m_Tile and the open set, removes the current tile, and recurses into
 * the lowest-F open tile. Find then follows parent links back from the goal.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class FindPath {
	private Vector2 m_Start;
	private Vector2 m_Goal;

	private Dictionary<string, TILE> m_Open;
	private Dictionary<string, TILE> m_Tile;
	
	private int m_Depth;
	
	public FindPath() {
	
	}

	~FindPath() {
		if (m_Open != null) {
			m_Open.Clear();
		}
		if (m_Tile != null) {
			m_Tile.Clear();
		}
		m_Open = null;
		m_Tile = null;
	}

	public List<TILE> Find(Vector2 start, Vector2 goal) {
		m_Start = start;
		m_Goal = goal;
		
		m_Open = new Dictionary<string, TILE>();
		m_Tile = new Dictionary<string, TILE>();

		TILE cTile = new TILE(m_Start, m_Goal);
		m_Depth = 0;
		
		bool result = Search(cTile);
		
		List<TILE> path = new List<TILE>();
		
		if (result == true) {
			// With start equal to goal nothing is stored, so the start tile is used.
			string key = m_Goal.x.ToString() + "_" + m_Goal.y.ToString();
			ReversePos(m_Tile.ContainsKey(key) ? m_Tile[key] : cTile, path);
		}
		
		return path;
	}

	/// <summary>
	/// Recurses to the root first, so tiles are appended start to goal.
	/// </summary>
	private void ReversePos(TILE tile, List<TILE> path) {
		if (tile.Parent != null) {
			ReversePos(tile.Parent, path);
			path.Add(tile);
		}
		else {
			path.Add(tile);
		}
	}

	private void CreateTile(TILE parent, Vector2 pos) {
		for (int i = -1; i <= 1; i++) {
			for (int j = -1; j <= 1; j++) {
				string key = (pos.x + i).ToString() + "_" + (pos.y + j).ToString();

				// Positions with info value 0 are never added.
				if (Extern.m_TileInfo[key].AsInt == 0) {
					continue;
				}
				
				if (m_Tile.ContainsKey(key) == false) {
					TILE neighbor = new TILE(parent, new Vector2(pos.x + i, pos.y + j), m_Goal);
					
					m_Tile.Add(neighbor.Key, neighbor);
					
					if (m_Open.ContainsKey(key) == false) {
						m_Open.Add(key, neighbor);
					}
				}
			}
		}
	}

	private bool Search(TILE tile) {
		if (tile.Pos == m_Goal) {
			return true;
		}
		
		// The 1001st expansion throws.
		if (++m_Depth > 1000) {
			throw new System.Exception("Depth Error: " + m_Depth);
		}
		
		CreateTile(tile, tile.Pos);
		
		m_Open.Remove(tile.Key);
		
		var nextList = m_Open.Values.ToList();
		nextList.Sort((TILE p1, TILE p2) => p1.F.CompareTo(p2.F));
		
		// An empty open set means the goal was not reached.
		if (nextList.Count == 0) {
			return false;
		}
		
		return Search(nextList[0]);
	}
}
