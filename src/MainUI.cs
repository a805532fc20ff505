/*
 * Holds two toggle arrays and two five-slot powerup flag arrays; Start is empty.
 */
using UnityEngine;

public class MainUI : MonoBehaviour
{
	public tk2dUIToggleControl[] checkboxes;
	public tk2dUIToggleControl[] checkboxesNormal;

	bool[] blitzPowerups = new bool[5];
	bool[] normalPowerups = new bool[5];

	void Start () 
	{

	}
}
