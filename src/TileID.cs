/*
 * Holds a column and row index for its GameObject.
 */
using UnityEngine;

public class TileID : MonoBehaviour
{
	public int column;
	public int row;
}
