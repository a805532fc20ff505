/*
 * Empty MonoBehaviour base for GameBoard that adds no members of its own.
 */
using UnityEngine;

public class GameBoardBase : MonoBehaviour {
}
