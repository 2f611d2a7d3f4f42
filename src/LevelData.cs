/*
 * Empty component: it declares no fields or methods.
 */
using UnityEngine;

public class LevelData : MonoBehaviour
{
}
