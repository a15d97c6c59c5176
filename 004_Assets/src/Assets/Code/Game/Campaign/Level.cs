/*
 * Holds an inspector-assigned array of game objects for a campaign level.
 */
using UnityEngine;

public class Level : MonoBehaviour
{
	public GameObject[] zhones;
}
